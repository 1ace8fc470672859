/*
 * Loads the program's data model from Data/main.xml under the streaming assets path into one
 * shared Main, which the instance property loads on first use. The XmlSerializer is given every
 * public Model type so derived nodes and params can be read and written, and after reading,
 * PostSerialization loads icon textures and indexes icons and line params by id. LoadAndroid reads
 * the same file through a jar URL, and Save writes the model back as XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using System.Collections;
using UnityEngine;

namespace Model {
    public class Main {
        private static Main mInstance;

        /// <summary>
        /// On Android, streaming assets are inside the APK, and their path already holds the jar URL
        /// prefix.
        /// </summary>
        public static string mainPath = Application.streamingAssetsPath;
        /// <summary>
        /// Static initializers run in textual order, so mainPath, dataPath and dataFilePath must
        /// stay declared in this sequence; moved around, a path would be built from a value not yet
        /// set.
        /// </summary>
        public static string dataPath = mainPath + Path.DirectorySeparatorChar + "Data" + Path.DirectorySeparatorChar;
        private static string dataFilePath = dataPath + "main.xml";
        /// <summary>
        /// Every public type in the Model namespace is given to the serializer so subclasses of the
        /// declared field types can be read and written.
        /// </summary>
        private static Type[] extraTypes = GetExtraTypes();

        /// <summary>
        /// First access reads the file; a missing main.xml makes this getter throw, and the next
        /// access tries again.
        /// </summary>
        public static Main instance {
            get {
                if (mInstance == null)
                    Load();
                return mInstance;
            }
        }

        private static Type[] GetExtraTypes() {
            var types = new ArrayList();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies) {
                var assemblyTypes = assembly.GetTypes();
                foreach (var type in assemblyTypes) {
                    if (type.Namespace == "Model" && type.IsVisible)
                        types.Add(type);
                }
            }
            return (Type[]) types.ToArray(typeof (Type));
        }

        /// <summary>
        /// Each call replaces the shared instance with a freshly read one, whose lookup tables
        /// start empty until PostSerialization fills them.
        /// </summary>
        public static Main Load() {
            using var fs = new FileStream(dataFilePath, FileMode.Open);
            var serializer = new XmlSerializer(typeof (Main), extraTypes);
            mInstance = (Main) serializer.Deserialize(fs);
            fs.Close();
            mInstance.PostSerialization();
            return mInstance;
        }

        /// <summary>
        /// The do-while polls until the request is done, so the caller is blocked for the whole
        /// download and one log line is written per poll.
        /// </summary>
        public static Main LoadAndroid() {
            string pathMain = "jar:file://" + Application.dataPath + "!/assets/" + "Data/";
            WWW www = new WWW(pathMain + "main.xml");
            Debug.Log(" [??www.isDone??] " + www.isDone);
            // A jar URL is no directory, so the listing fails there and loading goes on.
            try {
                String[] items = Directory.GetFiles("jar:file://" + Application.dataPath + "!/assets");
                foreach (string item in items) {
                    Debug.Log(item);
                }
            } catch (Exception e) {
                Debug.Log(e.Message);
            }
            Debug.Log("end");
            do {
                Debug.Log("----------------------------- " + www.error);
            } while (!www.isDone);
            Debug.Log(www.text);

            var serializer = new XmlSerializer(typeof(Main), extraTypes);

            mInstance = (Main)serializer.Deserialize(new StringReader(www.text));
            Debug.Log("------------------" + mInstance + "--------------------------");
            mInstance.PostSerialization();
            return mInstance;
        }

        public LineParams[] lineParams;
        /// <summary>
        /// Private, so the serializer skips it; it is filled only by PostSerialization.
        /// </summary>
        private Dictionary<int, LineParams> lineParamsById = new Dictionary<int, LineParams>();
        public Icon[] icons;
        private Dictionary<int, Icon> iconsById = new Dictionary<int, Icon>();
        [XmlElement("MainNode")]
        public MainNode mainNode;

        public Main() {
            Debug.Log("[-] "+Model.Main.mainPath);
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated id, so two icons or two line params sharing an id
        /// stop the load partway.
        /// </summary>
        private void PostSerialization() {
            if (icons != null && icons.Length > 0) {
                foreach (var icon in icons) {
                    icon.LoadTexture();
                    iconsById.Add(icon.id, icon);
                }
            }

            if (lineParams != null && lineParams.Length > 0) {
                foreach (var param in lineParams) {
                    lineParamsById.Add(param.id, param);
                }
            }
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file; with no path given, the loaded main.xml
        /// itself is replaced.
        /// </summary>
        public void Save(string path = null) {
            var serializer = new XmlSerializer(typeof (Main), extraTypes);
            using var fs = new FileStream(path ?? dataFilePath, FileMode.Create);
            serializer.Serialize(fs, this);
            fs.Close();
            Debug.Log("Saved...");
            Debug.Log(dataFilePath);
        }


    }
}
