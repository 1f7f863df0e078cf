// Replacement for WinDatabase, the maker's local database library. A database is a catalog file at
// its path, listing its tables; each table's rows are kept as XML in the file "<path>.<table>.xml".
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace WinDatabase
{
    public interface ITable
    {
        bool IsDirty { get; }
        void Save();
    }

    public class Database
    {
        readonly string path;
        readonly Dictionary<string, ITable> tables = new Dictionary<string, ITable>();

        Database(string path) { this.path = path; }

        public IEnumerable<ITable> Tables { get { return tables.Values; } }

        public static bool DoesDatabaseExists(string path) { return File.Exists(path); }

        public static Database CreateDatabase(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            return new Database(path);
        }

        /// <summary>Reads the catalog and every table it lists; throws on a file it can't read.</summary>
        public static Database OpenDatabase(string path, bool create)
        {
            var database = new Database(path);
            string[] names;
            using (var stream = File.OpenRead(path))
                names = (string[])new XmlSerializer(typeof(string[])).Deserialize(stream);
            foreach (string name in names)
            {
                Type type = Type.GetType(name, true);
                var table = (ITable)Activator.CreateInstance(typeof(Table<>).MakeGenericType(type), true);
                ((ITableFile)table).Load(database.TableFile(type));
                database.tables[type.FullName] = table;
            }
            return database;
        }

        string TableFile(Type type) { return path + "." + type.Name + ".xml"; }

        public void CreateTable<T>(string name)
        {
            var table = new Table<T>();
            ((ITableFile)table).Load(TableFile(typeof(T)));
            tables[typeof(T).FullName] = table;
        }

        public bool DoesTableExists(Type type, string name)
        {
            return type != null && tables.ContainsKey(type.FullName);
        }

        public Table<T> Table<T>(string name) { return (Table<T>)tables[typeof(T).FullName]; }

        /// <summary>Writes the catalog and every table.</summary>
        public void Save()
        {
            var names = new List<string>();
            foreach (ITable table in tables.Values)
            {
                table.Save();
                names.Add(table.GetType().GetGenericArguments()[0].AssemblyQualifiedName);
            }
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(string[])).Serialize(stream, names.ToArray());
        }
    }

    interface ITableFile
    {
        void Load(string file);
    }

    /// <summary>A table's rows. It is dirty after AddItem, Remove, Updated or a change of one of
    /// its rows, and clean after Save.</summary>
    public class Table<T> : ITable, ITableFile, IEnumerable<T>
    {
        readonly List<T> rows = new List<T>();
        string file;

        internal Table() { }

        public bool IsDirty { get; private set; }
        public int Count { get { lock (rows) return rows.Count; } }

        void ITableFile.Load(string file)
        {
            this.file = file;
            if (!File.Exists(file))
                return;
            using (var stream = File.OpenRead(file))
                foreach (T row in (List<T>)new XmlSerializer(typeof(List<T>)).Deserialize(stream))
                    Attach(row);
        }

        void Attach(T row)
        {
            rows.Add(row);
            if (row is INotifyPropertyChanged notifying)
                notifying.PropertyChanged += (sender, e) => IsDirty = true;
        }

        public void AddItem(T item)
        {
            lock (rows) Attach(item);
            IsDirty = true;
        }

        public void Remove(T item)
        {
            lock (rows) rows.Remove(item);
            IsDirty = true;
        }

        public void Updated() { IsDirty = true; }

        public void Save()
        {
            lock (rows)
            {
                using (var stream = File.Create(file))
                    new XmlSerializer(typeof(List<T>)).Serialize(stream, rows);
                IsDirty = false;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (rows) return new List<T>(rows).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
