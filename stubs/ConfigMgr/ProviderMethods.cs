// Stand-in for the SMS Provider's server side: the keys it assigns to new instances and the
// methods the extensions call.
using System;
using System.Collections.Generic;

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
    static class ProviderMethods
    {
        /// <summary>Keys the provider assigns when an instance of these classes is first saved.</summary>
        static readonly Dictionary<string, string> generatedKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
        };

        internal static void AssignKeys(WqlConnectionManager connection, string className, Dictionary<string, object> properties)
        {
            if (generatedKeys.TryGetValue(className, out string key) && !properties.ContainsKey(key))
                properties[key] = connection.NextKey();
        }

        internal static IResultObject Run(WqlConnectionManager connection, string className, WqlResultObject instance, string methodName, Dictionary<string, object> parameters)
        {
            throw new NotSupportedException(className + "." + methodName);
        }
    }
}
