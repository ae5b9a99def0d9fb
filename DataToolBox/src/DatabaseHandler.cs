using ToolInterfaces;

namespace DataToolBox
{
    public class DatabaseHandler : IDatabase
    {
        /// <summary>
        /// Returns an instance of the manager object that serializes and deserializes data in memory (e.g. DataManager)
        /// </summary>
        public virtual IDataModel Manager
        {
            get { return Model; }
        }
        /// <summary>
        /// Returns an instance of the underlying data store (e.g. DataSource) that stores the information retrieved by the manager object	
        /// </summary>
        public virtual IDataSource Source
        {
            get { return SourceHandler; }
        }

        public DataManager Model;
        public DataSource SourceHandler;
        /// <summary>
        /// Constructor for the database object in an MVC design.
        /// </summary>
        public DatabaseHandler(DataManager Dm, DataSource DB)
        {
            Model=Dm;
            SourceHandler=DB;
        }
    }
}
