// Stand-in for the Unity engine's rendering side: Camera (a perspective projection for the
// viewport and screen conversions), Canvas, renderers and materials that hold colours, textures
// that know their size, and plain holders for Animator, BoxCollider, Shader, Sprite and WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public class Camera : Behaviour {
        public static Camera main {
            get { return Engine.behaviours.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled); }
        }

        // z is the depth in front of the camera; 60 degrees vertical field of view.
        public Vector3 WorldToViewportPoint(Vector3 p) {
            var v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = (float)Math.Tan(30 * Math.PI / 180) * v.z, w = h * Screen.width / Screen.height;
            return new Vector3((v.x / w + 1) / 2, (v.y / h + 1) / 2, v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p) {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p) {
            return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
        }
    }

    public class Canvas : Behaviour {
        /// <summary>
        /// Fixed at 1 in this stub, whereas in Unity the value follows the canvas's scaling setup.
        /// </summary>
        public float scaleFactor { get { return 1; } }
    }

    public class Shader : Object {
        /// <summary>
        /// Unity returns null for a shader name it doesn't know, but this stub always returns a new
        /// Shader with that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal readonly HashSet<string> keywords = new HashSet<string>();

        public Material(string name) { this.name = name; }
        public Material(Shader shader) { name = shader.name; }

        public Color color {
            get { return colors.TryGetValue("_Color", out var c) ? c : Color.white; }
            set { colors["_Color"] = value; }
        }

        public void SetColor(string property, Color value) { colors[property] = value; }
        public Color GetColor(string property) { return colors.TryGetValue(property, out var c) ? c : Color.black; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        /// <summary>
        /// The value is dropped in this stub, unlike Unity, which stores it on the material.
        /// </summary>
        public void SetInt(string property, int value) { }
        public bool SetPass(int pass) { return true; }
    }

    public class Renderer : Component {
        public Material[] sharedMaterials = new Material[0];
        private bool instanced;

        // The first read hands out per-renderer copies, named as the engine names them.
        public Material[] materials {
            get {
                if (!instanced) {
                    instanced = true;
                    sharedMaterials = sharedMaterials.Select(m => {
                        var copy = new Material(m.name + " (Instance)");
                        foreach (var pair in m.colors) copy.colors[pair.Key] = pair.Value;
                        foreach (var k in m.keywords) copy.keywords.Add(k);
                        return copy;
                    }).ToArray();
                }
                return (Material[])sharedMaterials.Clone();
            }
            set {
                instanced = true;
                sharedMaterials = (Material[])value.Clone();
            }
        }

        internal override void CopyFrom(Component source) { sharedMaterials = ((Renderer)source).sharedMaterials; }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Animator : Behaviour {
        public void SetTime(double time) { }
    }

    public class BoxCollider : Behaviour { }

    public class Sprite : Object { }

    public class Texture : Object {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Reads the size from a PNG header.
        public bool LoadImage(byte[] data) {
            // Any 24 bytes or more are accepted here without a check of the signature, while Unity
            // decodes the image and returns false for data it can't read.
            if (data.Length < 24) return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    // Reads a file:// address; any other is done at once with an error.
    public class WWW {
        public bool isDone = true;
        public string error;
        public string text = "";

        public WWW(string url) {
            if (url.StartsWith("file://") && File.Exists(url.Substring(7))) text = File.ReadAllText(url.Substring(7));
            else error = "cannot load " + url;
        }
    }
}

namespace UnityEngine.Rendering {
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum CullMode { Off = 0 }
}
