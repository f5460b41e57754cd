// Stand-in for the SMS Provider client: a connection whose instances live in memory, loaded from a
// small site file. It answers "SELECT * FROM Class" and runs the provider methods in ProviderMethods.
// A property may hold embedded objects (WqlEmbeddedObject), read and written as instances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.ConfigurationManagement.ManagementProvider
{
    public abstract class ConnectionManagerBase
    {
        public Dictionary<string, object> NamedValueDictionary { get; } = new Dictionary<string, object>();

        public abstract QueryProcessorBase QueryProcessor { get; }

        public abstract IResultObject CreateInstance(string className);

        public abstract IResultObject CreateInstance(object instanceObject);

        public abstract IResultObject CreateEmbeddedObjectInstance(string className);

        public abstract IResultObject ExecuteMethod(string className, string methodName, Dictionary<string, object> methodParameters);
    }

    public abstract class QueryProcessorBase
    {
        public abstract IResultObject ExecuteQuery(string query);
    }

    /// <summary>An instance, one of its properties, or a set of query results.</summary>
    public abstract class IResultObject : IEnumerable
    {
        public virtual IResultObject this[string propertyName] => throw new NotSupportedException();
        public virtual object ObjectValue { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public string StringValue
        {
            get => ObjectValue is null ? null : Convert.ToString(ObjectValue, CultureInfo.InvariantCulture);
            set => ObjectValue = value;
        }

        public int IntegerValue { get => Convert.ToInt32(ObjectValue, CultureInfo.InvariantCulture); set => ObjectValue = value; }
        public bool BooleanValue { get => ObjectValue != null && Convert.ToBoolean(ObjectValue, CultureInfo.InvariantCulture); set => ObjectValue = value; }
        public string[] StringArrayValue { get => ObjectValue as string[] ?? new string[0]; set => ObjectValue = value; }

        public virtual List<IResultObject> GetArrayItems(string propertyName) => throw new NotSupportedException();
        public virtual void SetArrayItems(string propertyName, List<IResultObject> arrayItems) => throw new NotSupportedException();
        public virtual void Get() => throw new NotSupportedException();
        public virtual void Put() => throw new NotSupportedException();
        public virtual void Delete() => throw new NotSupportedException();
        public virtual IResultObject ExecuteMethod(string methodName, Dictionary<string, object> methodParameters) => throw new NotSupportedException();
        public virtual IEnumerator GetEnumerator() => Enumerable.Empty<IResultObject>().GetEnumerator();
    }
}

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
    public class WqlConnectionManager : ConnectionManagerBase
    {
        internal readonly object Sync = new object();
        internal readonly Dictionary<string, List<Dictionary<string, object>>> Store = new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);
        int lastKey = 16777216;

        public WqlConnectionManager()
        {
            NamedValueDictionary["ConnectedSiteCode"] = "CAL";
            NamedValueDictionary["ConnectedServerVersion"] = "5.00.7958.1000";
        }

        /// <summary>Loads the site (code, version, instances) from a site file.</summary>
        public bool Connect(string siteFile)
        {
            // The library's Connect takes a server name and reaches the SMS Provider over WMI.
            // This stub instead reads a site file, returning true whenever the file loads.
            XElement site = XDocument.Load(siteFile).Root;
            NamedValueDictionary["ConnectedSiteCode"] = (string)site.Attribute("code");
            NamedValueDictionary["ConnectedServerVersion"] = (string)site.Attribute("version");
            foreach (XElement instance in site.Elements("instance"))
            {
                IResultObject created = CreateInstance((string)instance.Attribute("class"));
                foreach (XElement property in instance.Elements("property"))
                    created[(string)property.Attribute("name")].ObjectValue = Parse(property);
                created.Put();
            }
            return true;
        }

        static object Parse(XElement property)
        {
            switch ((string)property.Attribute("type"))
            {
                case "int": return (int)property;
                case "bool": return (bool)property;
                case "datetime": return (DateTime)property;
                default: return property.Value;
            }
        }

        public override QueryProcessorBase QueryProcessor => new WqlQueryProcessor(this);

        public override IResultObject CreateInstance(string className) => new WqlResultObject(this, className, new Dictionary<string, object>(), null);

        /// <summary>A new instance from an embedded object, as a method's out parameter holds it.</summary>
        public override IResultObject CreateInstance(object instanceObject)
        {
            WqlEmbeddedObject embedded = (WqlEmbeddedObject)instanceObject;
            return new WqlResultObject(this, embedded.ClassName, new Dictionary<string, object>(embedded.Properties), null);
        }

        public override IResultObject CreateEmbeddedObjectInstance(string className) => CreateInstance(className);

        /// <summary>
        /// The library passes any method on to the provider. Here only the methods
        /// ProviderMethods.Run lists work, and any other throws NotSupportedException.
        /// </summary>
        public override IResultObject ExecuteMethod(string className, string methodName, Dictionary<string, object> methodParameters)
            => ProviderMethods.Run(this, className, null, methodName, methodParameters);

        internal int NextKey() { lock (Sync) return ++lastKey; }

        internal List<Dictionary<string, object>> Instances(string className)
        {
            lock (Sync)
            {
                if (!Store.TryGetValue(className, out List<Dictionary<string, object>> list))
                    Store[className] = list = new List<Dictionary<string, object>>();
                return list;
            }
        }
    }

    class WqlQueryProcessor : QueryProcessorBase
    {
        readonly WqlConnectionManager connection;

        public WqlQueryProcessor(WqlConnectionManager connection) { this.connection = connection; }

        public override IResultObject ExecuteQuery(string query)
        {
            // The library runs full WQL through the provider. This stub accepts only SELECT * FROM
            // one class, with no WHERE clause, and throws ArgumentException for anything else.
            string[] words = query.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 4 || !words[0].Equals("SELECT", StringComparison.OrdinalIgnoreCase) || words[1] != "*"
                || !words[2].Equals("FROM", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Unsupported query: " + query);
            lock (connection.Sync)
                return new WqlResultList(connection.Instances(words[3])
                    .Select(stored => (IResultObject)new WqlResultObject(connection, words[3], new Dictionary<string, object>(stored), stored)).ToList());
        }
    }

    class WqlResultList : IResultObject
    {
        readonly List<IResultObject> items;

        public WqlResultList(List<IResultObject> items) { this.items = items; }

        public override IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>An instance: a copy of its property bag, written back by Put.</summary>
    public class WqlResultObject : IResultObject
    {
        readonly WqlConnectionManager connection;
        internal readonly Dictionary<string, object> Properties;
        Dictionary<string, object> stored;

        internal WqlResultObject(WqlConnectionManager connection, string className, Dictionary<string, object> properties, Dictionary<string, object> stored)
        {
            this.connection = connection;
            ClassName = className;
            Properties = properties;
            this.stored = stored;
        }

        public string ClassName { get; }

        public override IResultObject this[string propertyName] => new WqlPropertyValue(Properties, propertyName);

        internal WqlEmbeddedObject Embedded() => new WqlEmbeddedObject(ClassName, new Dictionary<string, object>(Properties));

        public override List<IResultObject> GetArrayItems(string propertyName)
            => (this[propertyName].ObjectValue as WqlEmbeddedObject[] ?? new WqlEmbeddedObject[0]).Select(item => connection.CreateInstance(item)).ToList();

        public override void SetArrayItems(string propertyName, List<IResultObject> arrayItems)
            => this[propertyName].ObjectValue = arrayItems.Select(item => ((WqlResultObject)item).Embedded()).ToArray();

        public override void Get()
        {
            if (stored == null)
                throw new InvalidOperationException("The instance has not been saved.");
            lock (connection.Sync)
                foreach (KeyValuePair<string, object> pair in stored)
                    Properties[pair.Key] = pair.Value;
        }

        public override void Put()
        {
            lock (connection.Sync)
            {
                ProviderMethods.FillReadOnly(ClassName, Properties);
                if (stored == null)
                {
                    ProviderMethods.AssignKeys(connection, ClassName, Properties);
                    stored = new Dictionary<string, object>();
                    connection.Instances(ClassName).Add(stored);
                }
                stored.Clear();
                foreach (KeyValuePair<string, object> pair in Properties)
                    stored[pair.Key] = pair.Value;
            }
        }

        public override void Delete()
        {
            lock (connection.Sync)
                if (stored == null || !connection.Instances(ClassName).Remove(stored))
                    throw new InvalidOperationException("The instance does not exist.");
            stored = null;
        }

        public override IResultObject ExecuteMethod(string methodName, Dictionary<string, object> methodParameters)
            => ProviderMethods.Run(connection, ClassName, this, methodName, methodParameters);
    }

    class WqlPropertyValue : IResultObject
    {
        readonly Dictionary<string, object> properties;
        readonly string name;

        public WqlPropertyValue(Dictionary<string, object> properties, string name)
        {
            this.properties = properties;
            this.name = name;
        }

        public override object ObjectValue
        {
            get => properties.TryGetValue(name, out object value) ? value : null;
            set => properties[name] = value;
        }
    }

    /// <summary>An embedded object as a property holds it: its class and its own property bag.</summary>
    class WqlEmbeddedObject
    {
        internal WqlEmbeddedObject(string className, Dictionary<string, object> properties)
        {
            ClassName = className;
            Properties = properties;
        }

        public string ClassName { get; }

        internal Dictionary<string, object> Properties { get; }
    }
}
