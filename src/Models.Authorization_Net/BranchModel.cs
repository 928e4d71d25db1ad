/*
 * Holds one branch's code and Arabic name; the tests read GetBranches' JSON into a list of these.
 */
namespace Models.Authorization_Net
{
    public class BranchModel
    {
        public int Code { get; set; }
        public string Arabic_Name { get; set; }
    }
}
