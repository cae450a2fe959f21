namespace ZalmeVo.Core.Interfaces
{
    /// <summary>
    /// A model that loads itself from the database (or mock data) and saves itself back.
    /// </summary>
    public interface IModel
    {
        void Load(bool loadMock = false);
        void Save();
    }
}
