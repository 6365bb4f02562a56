/*
 * Stand-in for WMI's System.Management, which is part of Windows: under Mono, the framework's
 * ManagementObjectSearcher.Get() throws NotImplementedException. It holds only the members that
 * Services.get_host calls. The query on Win32_OperatingSystem answers one object whose ProductType
 * is read from the environment variable WMI_PRODUCT_TYPE, and no object when that variable is unset.
 */
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            var product_type = Environment.GetEnvironmentVariable("WMI_PRODUCT_TYPE");
            // Only the query's ending is checked; WMI itself parses the whole query, selected
            // properties and conditions included.
            if (query.EndsWith("FROM Win32_OperatingSystem") && !string.IsNullOrEmpty(product_type))
            {
                objects.Add(new ManagementObject("ProductType", uint.Parse(product_type)));
            }

            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count
        {
            get { return objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal ManagementObject(string name, object value)
        {
            properties[name] = value;
        }

        public object GetPropertyValue(string name)
        {
            return properties[name];
        }
    }
}
