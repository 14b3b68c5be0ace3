// Stand-in for NetOffice's DAOApi.dll: the DAO types the project's files name.
namespace NetOffice.DAOApi
{
    public class Database
    {
        public string Name { get; set; }
    }

    public class Error
    {
    }
}
