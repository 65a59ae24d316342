// Stand-in for the Unity Editor's asset serialization: a ScriptableObject's serialized fields (public
// and [SerializeField]) are kept as JSON, a reference to another asset as that asset's path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    internal static class StandInSerializer
    {
        internal static void Write(Object asset)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(asset.assetPath));
            File.WriteAllText(asset.assetPath, FieldsToJson(asset).ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        internal static ScriptableObject Read(string path, Type type)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.assetPath = path;
            Populate(asset, (JsonObject)JsonNode.Parse(File.ReadAllText(path)));
            StandInScreen.SendMessage(asset, "OnEnable");
            return asset;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(ScriptableObject) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unity leaves out a public field marked [NonSerialized], but this stub writes
                    // and reads it like any other public field.
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField)))) yield return field;
                }
            }
        }

        // An auto-property's backing field is kept under the property's name.
        private static string Key(FieldInfo field) => field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name;

        private static JsonObject FieldsToJson(object value)
        {
            var json = new JsonObject();
            foreach (FieldInfo field in SerializedFields(value.GetType())) json[Key(field)] = ToJson(field.GetValue(value));
            return json;
        }

        private static JsonNode ToJson(object value)
        {
            switch (value)
            {
                case null: return null;
                case Object asset: return asset.assetPath;
                // Unity stores an enum field as its number; this stub stores the member's name, so
                // renaming the member stops the value from being read back.
                case Enum enumValue: return enumValue.ToString();
                case string or bool or int or float or double or long: return JsonSerializer.SerializeToNode(value);
                case IList list:
                    var array = new JsonArray();
                    foreach (object item in list) array.Add(ToJson(item));
                    return array;
                default: return FieldsToJson(value);
            }
        }

        private static void Populate(object target, JsonObject json)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                if (json.TryGetPropertyValue(Key(field), out JsonNode node)) field.SetValue(target, FromJson(node, field.FieldType));
            }
        }

        private static object FromJson(JsonNode node, Type type)
        {
            if (node == null) return null;
            if (typeof(Object).IsAssignableFrom(type)) return AssetDatabase.LoadAssetAtPath((string)node, type);
            if (type.IsEnum) return Enum.Parse(type, (string)node);
            if (type == typeof(string) || type.IsPrimitive) return node.Deserialize(type);
            if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonNode item in node.AsArray()) list.Add(FromJson(item, type.GetGenericArguments()[0]));
                return list;
            }
            object value = Activator.CreateInstance(type, true);
            Populate(value, node.AsObject());
            return value;
        }
    }
}
