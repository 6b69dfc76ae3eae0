/*
 * Maps the dbo.Result table for LINQ to SQL. ChartDataContext opens the database and exposes the
 * Results table, and Result is the row entity. Its setters raise change notifications so the
 * context can track edits before SubmitChanges. Constructors without a mapping argument share one
 * static attribute-based mapping source.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;

namespace ChartApplication.Repositories.SqlServer
{
    [Database(Name="Chart")]
    public class ChartDataContext : DataContext
    {
        /// <summary>
        /// Static, so every context created without an explicit mapping uses this same instance.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();


        /// <summary>
        /// Reads the ChartConnectionString entry from application configuration; if that entry is
        /// absent, the lookup returns null and dereferencing it throws.
        /// </summary>
        public ChartDataContext() : base(ConfigurationManager.ConnectionStrings["ChartConnectionString"].ConnectionString, mappingSource)
        {
        }

        public ChartDataContext(string connection) : 
                base(connection, mappingSource)
        {
        }

        public ChartDataContext(IDbConnection connection) : 
                base(connection, mappingSource)
        {
        }

        public ChartDataContext(string connection, MappingSource mappingSource) : 
                base(connection, mappingSource)
        {
        }

        public ChartDataContext(IDbConnection connection, MappingSource mappingSource) : 
                base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Each access asks the context for its table of Result rows; queries on it run against the
        /// database when enumerated.
        /// </summary>
        public Table<Result> Results
        {
            get
            {
                return this.GetTable<Result>();
            }
        }
    }

    [Table(Name="dbo.Result")]
    public class Result : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One argument object with an empty property name is reused for every PropertyChanging
        /// event.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private string _ID;

        private string _GPA;

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ID is the non-null primary key of up to 50 characters, and GPA below is non-null and
        /// limited to 4 characters.
        /// </summary>
        [Column(Storage="_ID", DbType="NVarChar(50) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
        public string ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                // Notifications fire only on an actual change: Changing before the field is
                // written and Changed with the property name after, which lets the context record
                // the original value.
                if ((this._ID != value))
                {
                    this.SendPropertyChanging();
                    this._ID = value;
                    this.SendPropertyChanged("ID");
                }
            }
        }

        [Column(Storage="_GPA", DbType="NVarChar(4) NOT NULL", CanBeNull=false)]
        public string GPA
        {
            get
            {
                return this._GPA;
            }
            set
            {
                if ((this._GPA != value))
                {
                    this.SendPropertyChanging();
                    this._GPA = value;
                    this.SendPropertyChanged("GPA");
                }
            }
        }

        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
