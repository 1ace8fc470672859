/*
 * An icon entry whose texture is loaded on demand from the Icons folder under StreamingAssets;
 * both scale factors default to one.
 */
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace Model {
	public class Icon {

    [XmlAttribute]
    public int id;

    [XmlAttribute]
    public string src;

    [XmlIgnore]
    public Texture2D texture;

    [XmlAttribute]
    public float scaleX = 1f;

    [XmlAttribute]
    public float scaleY = 1f;

    public void LoadTexture() {
      string textureFilePath = Path.Combine(Application.streamingAssetsPath, "Icons/" + src);
      // A missing file throws UnityException. The 1x1 texture is only a placeholder that LoadImage
      // resizes to the decoded image.
      if (File.Exists(textureFilePath)) {
        this.texture = new Texture2D(1, 1);
        this.texture.LoadImage(File.ReadAllBytes(textureFilePath));
      } else {
        throw new UnityException("No icon file: " + textureFilePath);
      }
    }

  }
}
