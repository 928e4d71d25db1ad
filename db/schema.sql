CREATE TABLE dbo.Branches (Code INT PRIMARY KEY, NameAr NVARCHAR(200), ClientCode INT, IsVisible BIT);
CREATE TABLE dbo.SecurityUser (SecurityUserCode INT PRIMARY KEY, UserName NVARCHAR(100), SecurityGroupCode INT, IsActive BIT);
CREATE TABLE dbo.SecurityUserDetail (SecurityUserID INT, PrivilegeID INT);
CREATE TABLE dbo.SecurityGroupDetail (SecurityGroupID INT, PrivilegeID INT);
CREATE TABLE dbo.SecurityPrivilegeEndPoints (ID INT PRIMARY KEY, ControllerName NVARCHAR(100), ActionName NVARCHAR(100), HTTPMethod NVARCHAR(10));
CREATE TABLE dbo.SecurityPrivilegeEndPointsDetails (SecurityPrivilegeEndPointId INT, SecurityPrivilegeID INT);
