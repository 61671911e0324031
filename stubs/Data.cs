// Stand-in for the data API of the GIS host program that loads the plug-in. The host is a whole
// GIS program and is not rebuilt here: this file holds only the members that the plug-in calls,
// handing the work on to a MariaDB database through MySqlConnector.
using System;
using System.Collections.Generic;
using System.Globalization;
using MySqlConnector;
using Topobase.Data.Doc.Topologies;

namespace Topobase.Data
{
    /// <summary>
    /// An open connection to a document's database.
    /// </summary>
    public class TBConnection : IDisposable
    {
        /// <summary>
        /// Opens the database of the connection string. The session treats '' as NULL, as the
        /// database that the plug-in's SQL was written for does.
        /// </summary>
        public TBConnection(string connectionString)
        {
            MySqlConnection = new MySqlConnection(connectionString);
            MySqlConnection.Open();
            using (MySqlCommand command = new MySqlCommand("SET SESSION sql_mode = CONCAT(@@sql_mode, ',EMPTY_STRING_IS_NULL')", MySqlConnection))
                command.ExecuteNonQuery();
            FeatureClasses = new FeatureClasses(this);
            Topologies = new Topologies(this);
        }

        internal MySqlConnection MySqlConnection { get; private set; }

        /// <summary>
        /// The feature classes of the document, by table name.
        /// </summary>
        public FeatureClasses FeatureClasses { get; private set; }

        /// <summary>
        /// The topologies of the document.
        /// </summary>
        public Topologies Topologies { get; private set; }

        public void Dispose()
        {
            MySqlConnection.Dispose();
        }
    }

    /// <summary>
    /// The feature classes of a document.
    /// </summary>
    public class FeatureClasses
    {
        private readonly TBConnection m_connection;

        internal FeatureClasses(TBConnection connection)
        {
            m_connection = connection;
        }

        /// <summary>
        /// The feature class whose table has the name.
        /// </summary>
        public FeatureClass this[string name]
        {
            get { return new FeatureClass(m_connection, name); }
        }
    }

    /// <summary>
    /// A feature class: a table whose rows are features, with the columns FID and, where there is
    /// one, GEOM, and one attribute for each other column.
    /// </summary>
    public class FeatureClass
    {
        private readonly TBConnection m_connection;
        private readonly string m_name;

        internal FeatureClass(TBConnection connection, string name)
        {
            m_connection = connection;
            m_name = name;
        }

        /// <summary>
        /// Deletes the features that match the SQL filter.
        /// </summary>
        public void DeleteFeatures(string filter)
        {
            using (MySqlCommand command = new MySqlCommand("DELETE FROM " + m_name + " WHERE " + filter, m_connection.MySqlConnection))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// The features that match the SQL filter.
        /// </summary>
        public FeatureList GetFeatures(string filter)
        {
            FeatureList features = new FeatureList();
            using (MySqlCommand command = new MySqlCommand("SELECT * FROM " + m_name + " WHERE " + filter, m_connection.MySqlConnection))
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Feature feature = new Feature();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        string column = reader.GetName(i).ToUpperInvariant();
                        if (column == "FID")
                            feature.FID = Convert.ToInt64(value);
                        else if (column == "GEOM")
                            feature.Geometry = value;
                        else
                            feature.Attributes[column] = new Attribute { Value = value };
                    }
                    features.Add(feature);
                }
            }
            return features;
        }

        /// <summary>
        /// A new feature of the class, not yet stored, with an empty attribute for each column.
        /// </summary>
        public Feature CreateFeature()
        {
            Feature feature = new Feature();
            using (MySqlCommand command = new MySqlCommand("SELECT * FROM " + m_name + " WHERE 1 = 0", m_connection.MySqlConnection))
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string column = reader.GetName(i).ToUpperInvariant();
                    if (column != "FID" && column != "GEOM")
                        feature.Attributes[column] = new Attribute();
                }
            }
            return feature;
        }

        /// <summary>
        /// Stores a new feature; the table gives its FID, which the feature then holds.
        /// </summary>
        public void InsertFeature(ref Feature feature)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (feature.Geometry != null)
                values["GEOM"] = feature.Geometry;
            foreach (KeyValuePair<string, Attribute> attribute in feature.Attributes)
                values[attribute.Key] = attribute.Value.Value ?? DBNull.Value;

            List<string> parameters = new List<string>();
            using (MySqlCommand command = new MySqlCommand())
            {
                command.Connection = m_connection.MySqlConnection;
                foreach (KeyValuePair<string, object> value in values)
                {
                    parameters.Add("@p" + parameters.Count);
                    command.Parameters.AddWithValue(parameters[parameters.Count - 1], value.Value);
                }
                command.CommandText = "INSERT INTO " + m_name + " (" + string.Join(", ", values.Keys) + ") VALUES (" +
                                      string.Join(", ", parameters) + ") RETURNING FID";
                feature.FID = Convert.ToInt64(command.ExecuteScalar());
            }
        }
    }

    /// <summary>
    /// Features read from a feature class.
    /// </summary>
    public class FeatureList : List<Feature>
    { }

    /// <summary>
    /// A feature: its FID, its geometry as stored, and its attributes by column name.
    /// </summary>
    public class Feature
    {
        public long FID { get; set; }

        public object Geometry { get; set; }

        public Dictionary<string, Attribute> Attributes { get; } = new Dictionary<string, Attribute>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The value of one attribute of a feature; null stands for NULL.
    /// </summary>
    public class Attribute
    {
        public object Value { get; set; }

        /// <summary>
        /// The value as text, "" for NULL.
        /// </summary>
        public string ValueString
        {
            get { return Value == null ? "" : Convert.ToString(Value, CultureInfo.InvariantCulture); }
        }
    }
}

namespace Topobase.Data.Provider
{
    /// <summary>
    /// An SQL statement on a document's database.
    /// </summary>
    public class Command : IDisposable
    {
        private readonly MySqlCommand m_command;

        public Command(string sql, TBConnection connection)
        {
            m_command = new MySqlCommand(sql, connection.MySqlConnection);
        }

        public int ExecuteNonQuery()
        {
            return m_command.ExecuteNonQuery();
        }

        /// <summary>
        /// The first column of the first row; DBNull for NULL.
        /// </summary>
        public object ExecuteScalar()
        {
            return m_command.ExecuteScalar();
        }

        public void Dispose()
        {
            m_command.Dispose();
        }
    }
}

namespace Topobase.Data.Doc.Topologies
{
    /// <summary>
    /// The topologies of a document, as recorded in its table TB_TOPOLOGY.
    /// </summary>
    public class Topologies
    {
        private readonly TBConnection m_connection;

        internal Topologies(TBConnection connection)
        {
            m_connection = connection;
        }

        /// <summary>
        /// The topology of the name; one with no row is not initialized.
        /// </summary>
        public Topology Get(string name)
        {
            using (MySqlCommand command = new MySqlCommand("SELECT INITIALIZED FROM TB_TOPOLOGY WHERE NAME = @name", m_connection.MySqlConnection))
            {
                command.Parameters.AddWithValue("@name", name);
                object initialized = command.ExecuteScalar();
                return new Topology { Initialized = initialized != null && initialized != DBNull.Value && Convert.ToBoolean(initialized) };
            }
        }
    }

    /// <summary>
    /// A topology of a document.
    /// </summary>
    public class Topology
    {
        public bool Initialized { get; set; }
    }
}
