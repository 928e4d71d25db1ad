INSERT INTO dbo.Branches VALUES (1, 'الفرع الرئيسي', 1, 1), (2, 'فرع مخفي', 1, 0), (3, 'فرع جدة', 1, 1), (4, 'فرع الرياض', 2, 1);
INSERT INTO dbo.SecurityUser VALUES (1, 'DALTATO', 30, 1), (2, 'direct', 30, 1), (3, 'grouped', 20, 1), (4, 'none', 30, 1), (5, 'inactive', 20, 0);
INSERT INTO dbo.SecurityUserDetail VALUES (2, 100), (2, 5);
INSERT INTO dbo.SecurityGroupDetail VALUES (20, 100), (20, 6), (30, 999);
INSERT INTO dbo.SecurityPrivilegeEndPoints VALUES (1, 'FilterTest', 'Action', 'GET');
INSERT INTO dbo.SecurityPrivilegeEndPointsDetails VALUES (1, 100);
