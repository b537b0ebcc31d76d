/*
 * Redirects type names read from a binary stream. Names of the listed rule and clause types are
 * moved from the MMC namespace to the DataStore namespace and resolved there, and every other name
 * resolves unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.MMC {
    internal class MySerializationBinder : SerializationBinder {
        public override  Type BindToType(string assemblyName, string typeName) {
            Type typeToDeserialize = null;

            // For each assemblyName/typeName that you want to deserialize to
            // a different type, set typeToDeserialize to the desired type.
            string[] classesToDeserialize = new string[] {
                "Obvilix.Console.MMC.RuleDefinition",
                "Obvilix.Console.MMC.ClauseDefinition",
                "Obvilix.Console.MMC.VersionClauseDef",
                "Obvilix.Console.MMC.StringClauseDef",
                "Obvilix.Console.MMC.DateTimeClauseDef",
                "Obvilix.Console.MMC.BoolClauseDef",
                "Obvilix.Console.MMC.NumericClauseDef",
                "Obvilix.Console.MMC.ProductClauseDef",
                "Obvilix.Console.MMC.ClauseDefType_Enum",
                "Obvilix.Console.MMC.ClauseDefOperation_Enum"
            };

            // The first listed name found anywhere inside typeName wins. Because it is matched as
            // a substring, it also catches generic types whose argument is one of these classes.
            foreach (var className in classesToDeserialize) {
                if (typeName.Contains(className)) {
                    // For a generic List, the outer assembly is kept and only the embedded
                    // argument is rewritten. For example, a List of MMC RuleDefinition from the
                    // snap-in assembly becomes a List of DataStore RuleDefinition from
                    // DataStoreAccess.
                    if (typeName.Contains("System.Collections.Generic.List")) {
                        string correctTypeName = className.Replace("Obvilix.Console.MMC", "Obvilix.Console.DataStore");
                        string newTypeName = typeName.Replace(className, correctTypeName);
                        newTypeName = newTypeName.Replace("ObvilixConsoleSnapin", "DataStoreAccess");

                        typeToDeserialize = Type.GetType(String.Format("{0}, {1}", newTypeName, assemblyName));
                        break;
                    } else {
                        // A plain type is always looked up in DataStoreAccess, whatever
                        // assemblyName says.
                        string correctTypeName = className.Replace("Obvilix.Console.MMC", "Obvilix.Console.DataStore");
                        typeToDeserialize = Type.GetType(String.Format("{0}, {1}", correctTypeName, "DataStoreAccess"));
                        break;
                    }
                }
            }

            // Type.GetType returns null for a name it cannot resolve, so both an unmatched name
            // and a failed rewrite fall back to the name as given.
            if (null == typeToDeserialize) {
                typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            }

            return typeToDeserialize;            
        }
    }
}
