/*
 * Keeps one lazily loaded tree of values per StorageLifecycle in a static cache, and persists it
 * as JSON in which each value other than a string, bool, null or list is wrapped in a one-key
 * object naming its kind. Encode turns the tree into JsonNodes, tagging ints, longs, floats,
 * doubles, decimals, dates, dictionaries and IStorable objects; Decode reverses this by reading
 * each object's first key. The file is read once per lifecycle, when Get first builds the
 * instance. Save, ToBytes and Replace write the current tree, and FromBytes builds a detached tree
 * from bytes.
 */
namespace IXBERO.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.Json;
    using System.Text.Json.Nodes;
    using UnityEngine;

    /// <summary>
    /// One tree of values per lifecycle, read from its file under Application.persistentDataPath
    /// on first use and written back by Save. The file keeps each value's exact type, because
    /// callers unbox exactly: a long comes back as a long, an int as an int.
    /// </summary>
    public class Storage
    {
        public delegate void SyncHandler();

        /// <summary>
        /// Every Get for a lifecycle returns the instance made on the first request; no entry is
        /// ever removed.
        /// </summary>
        private static Dictionary<StorageLifecycle, Storage> _storages = new Dictionary<StorageLifecycle, Storage>();

        private readonly StorageLifecycle _lifecycle;
        private Dictionary<string, object> _root;

        /// <summary>
        /// Raised by Save before the file is written, so components copy their state in.
        /// </summary>
        public event SyncHandler OnSync;

        private Storage(StorageLifecycle lifecycle)
        {
            _lifecycle = lifecycle;
            // The first Get for a lifecycle reads the disk here; a missing or unreadable file
            // gives an empty tree.
            _root = Load(FilePath);
        }

        public static Storage Get(StorageLifecycle lifecycle)
        {
            Storage storage;
            if (!_storages.TryGetValue(lifecycle, out storage))
            {
                storage = new Storage(lifecycle);
                _storages[lifecycle] = storage;
            }
            return storage;
        }

        /// <summary>
        /// The live dictionary: changes made through it are written by the next Save.
        /// </summary>
        public Dictionary<string, object> Root
        {
            get { return _root; }
        }

        private string FilePath
        {
            // E.g. lifecycle Player gives the file name StoragePlayer.json.
            get { return Path.Combine(Application.persistentDataPath, string.Format("Storage{0}.json", _lifecycle)); }
        }

        /// <summary>
        /// Gets the dictionary under key, creating it when missing; always the same live object.
        /// </summary>
        public Dictionary<string, object> GetDictionary(string key)
        {
            object value;
            // A key holding anything but a dictionary is overwritten with an empty one, and that
            // value is lost.
            if (!_root.TryGetValue(key, out value) || !(value is Dictionary<string, object>))
            {
                value = new Dictionary<string, object>();
                _root[key] = value;
            }
            return (Dictionary<string, object>)value;
        }

        /// <summary>
        /// Raises OnSync, then writes the tree to its file (through a temporary file, so a failed
        /// write keeps the previous save).
        /// </summary>
        public void Save()
        {
            if (OnSync != null)
            {
                OnSync();
            }
            string temp = FilePath + ".tmp";
            // Encode runs before the temporary file is opened, so an unsupported value throws
            // after OnSync but before any file is touched.
            File.WriteAllText(temp, Encode(_root).ToJsonString());
            File.Move(temp, FilePath, true);
        }

        /// <summary>
        /// The tree as its file holds it, for a copy kept elsewhere (the cloud save).
        /// </summary>
        public byte[] ToBytes()
        {
            // The same text Save writes, but OnSync is not raised, so it holds only what
            // components last copied in.
            return System.Text.Encoding.UTF8.GetBytes(Encode(_root).ToJsonString());
        }

        /// <summary>
        /// A tree from the bytes ToBytes gave; throws when they hold none.
        /// </summary>
        public static Dictionary<string, object> FromBytes(byte[] data)
        {
            // The root must be the dict-tagged object Encode writes for a dictionary, i.e. text
            // starting {"dict":{.
            return (Dictionary<string, object>)Decode(JsonNode.Parse(System.Text.Encoding.UTF8.GetString(data)));
        }

        /// <summary>
        /// Puts another tree in place of this one and writes it, without OnSync: the values the
        /// live components hold are dropped, so the scene has to be loaded again.
        /// </summary>
        public void Replace(Dictionary<string, object> root)
        {
            // _root is replaced before ToBytes encodes it, so an unsupported value still leaves
            // the new tree in memory when the write throws.
            _root = root;
            File.WriteAllBytes(FilePath, ToBytes());
        }

        private static Dictionary<string, object> Load(string path)
        {
            if (!File.Exists(path))
            {
                return new Dictionary<string, object>();
            }
            try
            {
                // Any read, parse, cast or decode failure is logged and an empty tree is used
                // instead; the file stays as it is until a later write replaces it.
                return (Dictionary<string, object>)Decode(JsonNode.Parse(File.ReadAllText(path)));
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("Storage file {0} could not be read, starting empty: {1}", path, e.Message));
                return new Dictionary<string, object>();
            }
        }

        private static JsonNode Encode(object value)
        {
            // Written as JSON null, which Decode turns back into null.
            if (value == null) return null;
            // Bools and strings stay untagged; they are the only plain JSON values Decode reads
            // without a tag.
            if (value is bool) return JsonValue.Create((bool)value);
            if (value is string) return JsonValue.Create((string)value);
            // Numbers are tagged so Decode knows the exact type to box, e.g. 5 as an int is
            // written {"int":5} and as a long {"long":5}.
            if (value is int) return Tagged("int", JsonValue.Create((int)value));
            if (value is long) return Tagged("long", JsonValue.Create((long)value));
            // Floats, doubles and decimals are stored as invariant text; "R" keeps the round trip
            // exact, e.g. 0.1f is written {"float":"0.1"}, and NaN or infinity survive as text.
            if (value is float) return Tagged("float", JsonValue.Create(((float)value).ToString("R", CultureInfo.InvariantCulture)));
            if (value is double) return Tagged("double", JsonValue.Create(((double)value).ToString("R", CultureInfo.InvariantCulture)));
            if (value is decimal) return Tagged("decimal", JsonValue.Create(((decimal)value).ToString(CultureInfo.InvariantCulture)));
            // ToBinary packs the ticks and the Kind into one long, which FromBinary unpacks.
            if (value is DateTime) return Tagged("date", JsonValue.Create(((DateTime)value).ToBinary()));
            // Only List<object> becomes a JSON array; other lists and arrays go on to the
            // IStorable check or the exception.
            if (value is List<object>)
            {
                JsonArray array = new JsonArray();
                foreach (object item in (List<object>)value) array.Add(Encode(item));
                return array;
            }
            if (value is Dictionary<string, object>) return Tagged("dict", EncodeMap((Dictionary<string, object>)value));
            if (value is IStorable)
            {
                // type holds the runtime class's full name so Decode can find it again; it is
                // added after the tag, so the tag stays the first key.
                JsonObject storable = Tagged("storable", EncodeMap(((IStorable)value).ToStorage()));
                storable["type"] = value.GetType().FullName;
                return storable;
            }
            // Any other type, e.g. a char or an int[], throws, which stops Save before its file is
            // written.
            throw new ArgumentException(string.Format("Storage cannot keep a value of type {0}.", value.GetType()));
        }

        private static JsonObject EncodeMap(IDictionary<string, object> map)
        {
            JsonObject obj = new JsonObject();
            foreach (KeyValuePair<string, object> pair in map) obj[pair.Key] = Encode(pair.Value);
            return obj;
        }

        private static JsonObject Tagged(string tag, JsonNode value)
        {
            // A one-key object whose key names the kind; Decode depends on that key coming first.
            return new JsonObject { [tag] = value };
        }

        private static object Decode(JsonNode node)
        {
            if (node == null) return null;
            if (node is JsonArray)
            {
                // Arrays become List<object>, the only list type Encode accepts.
                return ((JsonArray)node).Select(Decode).ToList();
            }
            if (node is JsonValue)
            {
                JsonValue plain = (JsonValue)node;
                // An untagged JSON string is read as a string and anything else as a bool, so an
                // untagged number throws here; Encode never writes one.
                return plain.GetValueKind() == JsonValueKind.String ? (object)plain.GetValue<string>() : plain.GetValue<bool>();
            }
            JsonObject obj = (JsonObject)node;
            // The first property picks the kind; for "storable" the type property is then read by
            // its name. An empty object throws here.
            KeyValuePair<string, JsonNode> tag = obj.First();
            switch (tag.Key)
            {
                case "int": return tag.Value.GetValue<int>();
                case "long": return tag.Value.GetValue<long>();
                case "float": return float.Parse(tag.Value.GetValue<string>(), CultureInfo.InvariantCulture);
                case "double": return double.Parse(tag.Value.GetValue<string>(), CultureInfo.InvariantCulture);
                case "decimal": return decimal.Parse(tag.Value.GetValue<string>(), CultureInfo.InvariantCulture);
                case "date": return DateTime.FromBinary(tag.Value.GetValue<long>());
                case "dict": return DecodeMap((JsonObject)tag.Value);
                // The data is decoded as an ordinary map first, so nested tagged values reach
                // FromStorage with their exact types.
                case "storable": return DecodeStorable((string)obj["type"], DecodeMap((JsonObject)tag.Value));
            }
            // An unknown tag throws; during Load that is caught and the whole file is replaced by
            // an empty tree.
            throw new FormatException(string.Format("Unknown stored value kind '{0}'.", tag.Key));
        }

        private static Dictionary<string, object> DecodeMap(JsonObject obj)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            foreach (KeyValuePair<string, JsonNode> pair in obj) map[pair.Key] = Decode(pair.Value);
            return map;
        }

        private static IStorable DecodeStorable(string typeName, Dictionary<string, object> data)
        {
            Type type = FindStorableType(typeName);
            if (type == null)
            {
                throw new FormatException(string.Format("No storable type is named '{0}'.", typeName));
            }
            // nonPublic true also accepts a private parameterless constructor; a type without one
            // throws MissingMethodException.
            IStorable storable = (IStorable)Activator.CreateInstance(type, true);
            storable.FromStorage(data);
            return storable;
        }

        private static Type FindStorableType(string typeName)
        {
            // Type.GetType with a name that is not assembly-qualified searches only the calling
            // assembly and the core library; the loop then asks each loaded assembly and keeps the
            // first match.
            Type type = Type.GetType(typeName);
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                type = type ?? assembly.GetType(typeName);
            }
            if (type != null)
            {
                return type;
            }
            // As a last resort, every type in every loaded assembly is searched for an IStorable
            // whose StorableAlias FullName equals the stored name, so a class can answer to a name
            // other than its own.
            return assemblies.SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(IStorable).IsAssignableFrom(t)
                    && t.GetCustomAttributes<StorableAlias>(false).Any(alias => alias.FullName == typeName));
        }
    }
}
