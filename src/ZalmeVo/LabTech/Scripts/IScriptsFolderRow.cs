namespace ZalmeVo.LabTech.Scripts
{
    /// <summary>
    /// The columns of a `scriptfolders` row.
    /// </summary>
    public interface IScriptsFolderRow
    {
        string FolderID { get; set; }
        string ParentID { get; set; }
        string Name { get; set; }
        string GUID { get; set; }
    }
}
