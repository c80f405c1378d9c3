/*
 * Lazily builds one shared registry of data containers, keyed by each container's concrete type;
 * at the moment it holds a single StringTableData. The first read of Instance creates the registry
 * and calls Load on every container, then Initialise on every container, so Initialise code can
 * count on all containers being loaded. Callers get a container by type through GetData.
 * Containers keep their rows either in a list read by position or in a list pre-sized to an enum's
 * value count and read by enum value.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Data
{
    public class Database
    {
        /// <summary>
        /// Keyed by exact runtime type, so GetData only finds a container when asked for that same
        /// type; asking for a base class returns null.
        /// </summary>
        private Dictionary<Type, DatabaseContainer> DataContainers { get; set; }

        private Database()
        {
            DataContainers = new Dictionary<Type, DatabaseContainer>();
            DataContainers.Add(typeof(StringTableData), new StringTableData());
        }

        private static Database m_instance  = null;
        public static Database Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new Database();
                    // m_instance is assigned before Load runs, so a container that reads Instance
                    // during Load or Initialise gets this same object rather than building a
                    // second one.
                    m_instance.Load();
                }
                return m_instance;
            }
        }

        public void Load()
        {
            foreach (DatabaseContainer container in DataContainers.Values)
            {
                container.Load();
            }

            // Kept as a second pass so that no Initialise runs until every container has finished
            // Load.
            foreach (DatabaseContainer container in DataContainers.Values)
            {
                container.Initialise();
            }
        }


        public T GetData<T>() where T : DatabaseContainer
        {
            if (DataContainers.ContainsKey(typeof(T)))
            {
                return DataContainers[typeof(T)] as T;
            }
            // Unregistered types give null rather than throwing, so callers must check the result.
            return null;
        }
    }

    // ==============================================

    public abstract class DatabaseContainer
    {
        protected string TextResource { get; set; }

        public DatabaseContainer() { }

        public abstract void Load();
        public virtual void Initialise() { }
    }

    //----------------------------------------------
    public abstract class TypedDatabaseContainer<T> : DatabaseContainer
    {
        protected List<T> Data { get; set; }
        public int Count
        {
            get { return Data.Count; }
        }

        public T this[int index]
        {
            get { return Data[index]; }
        }

        public TypedDatabaseContainer()
        {
            Data = new List<T>();
        }

        public T GetRandom()
        {
            // The int overload of Range excludes the upper bound, so with Count 3 the index is 0,
            // 1 or 2; on an empty list it is 0 and the indexer throws.
            int randomIndex = UnityEngine.Random.Range(0, Data.Count);
            return this[randomIndex];
        }
    }

    //---------------------------------------------------
    public abstract class EnumTypedDatabaseContainer<T, U> : DatabaseContainer
        where U : IComparable, IFormattable, IConvertible
    {
        protected List<T> Data { get; set; }
        public int Count
        {
            get { return Data.Count; }
        }

        public T this[U index]
        {
            // The enum value's underlying integer is used as the list position, so slots line up
            // only for enums whose values run 0 through count minus 1.
            get { return Data[index.ToInt32(null)]; }
        }

        public EnumTypedDatabaseContainer()
        {
            Data = new List<T>();

            // Filling one default(T) slot per enum value means the enum indexer never goes out of
            // range; subclasses overwrite these slots rather than appending to the list.
            int typeCount = Enum.GetValues(typeof(U)).Length;
            for (int i = 0; i < typeCount; ++i)
            {
                Data.Add(default(T));
            }
        }
    }
}
