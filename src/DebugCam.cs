/*
 * Shows the main camera's position and rotation in a debug panel each frame, rounded to two
 * decimals, and can copy the same values to the clipboard as a CamTargetNode XML element. Awake
 * wires up the child buttons and records the panel's starting background color. The isRecording
 * setter swaps between that color and the recording color. A show-ids button toggles node id
 * labels. Both property setters use fields filled in Awake, so they must not run before it.
 */
using UnityEngine;
using UnityEngine.UI;


public class DebugCam : MonoBehaviour {
    Text logText;
    Vector3 pos;
    Vector3 rot;
    public static DebugCam instance;
    public Button saveButton;
    private Text saveButtonLabel;
    private Image bg;
    public string camData;
    bool _isRecording = false;
    /// <summary>
    /// Setting the same value returns early, so only real changes log and restyle the panel. True
    /// paints the background recordingColor and relabels the save button; false restores the color
    /// captured in Awake.
    /// </summary>
    public bool isRecording {
        
        get {
            return _isRecording;
        }
        set {
            if(_isRecording == value) return;
            Debug.Log(_isRecording + ">>" + value);
            _isRecording = value;
            bg.color = value?recordingColor:normalColor;
            saveButtonLabel.text = value?"Abort Recording":"Save Visibility Log";   
        }
    }
    private Color recordingColor = new Color32(0xDD, 0x00, 0x22, 0xD0);

    private Color normalColor;
    private Text showIdsText;
    private bool _isIdsVisible;
    /// <summary>
    /// Showing adds one IdCanvas under every node in every InstantiateUtil view. Hiding removes
    /// every IdCanvas under each node. Nodes created after showing get no label.
    /// </summary>
    public bool isIdsVisible {
        set {
            if(_isIdsVisible == value) return;
            _isIdsVisible = value;
            showIdsText.text = value?"Hide Ids":"ShowIds";   
            if(value) {

                var idCanvasPF = Resources.Load<GameObject>("Prefabs/gui/IdCanvas");
                foreach( var scene in InstantiateUtil.views){
                    foreach( var node in scene.Value){
                        // SetParent with worldPositionStays false keeps the prefab's local offset
                        // and scale relative to each node, which IdCanvas.Start then divides by
                        // the node's scale.
                        Instantiate(idCanvasPF).transform.SetParent(node.Value.transform,false);
                    }
                }
            } else {
                foreach( var scene in InstantiateUtil.views){
                    foreach( var node in scene.Value){
                        foreach(var idCanvas in node.Value.GetComponentsInChildren<IdCanvas>()) Destroy(idCanvas.gameObject);
                    }
                }
            }
        }
    }

    void Awake(){
        // Each Awake overwrites instance, so the last DebugCam to wake is the one other code
        // reaches.
        instance = this;
        logText = GetComponentInChildren<Text>();
        saveButton = transform.FindChild("SaveBtn").GetComponent<Button>();
        saveButtonLabel = saveButton.GetComponentInChildren<Text>();
        var showIds = transform.FindChild("ShowIdsBtn").GetComponent<Button>();
        showIdsText = showIds.GetComponentInChildren<Text>();
        showIds.onClick.AddListener(OnShowIdsClick);
        bg = GetComponent<Image>();
        normalColor = bg.color;
    }
    void OnShowIdsClick(){
        isIdsVisible = !_isIdsVisible;
    }



    void Update () {
        // OnCopy reads the pos and rot cached here, so a copy reflects the camera as of the last
        // Update. Euler angles come out in the 0 to 360 range.
        pos = Camera.main.transform.position;
        rot = Camera.main.transform.rotation.eulerAngles;
        camData = "Camera\n\n" +
                "x: "+ FloatToString(pos.x) + "\n" +
                "y: "+ FloatToString(pos.y) + "\n" +
                "z: "+ FloatToString(pos.z) + "\n" +
                "rotX: "+ FloatToString(rot.x) +  "\n" +
                "rotY: "+ FloatToString(rot.y) + "\n" +
                "rotZ: "+ FloatToString(rot.z);
        logText.text = camData;
    }

    public void OnCopy(){
         // F format with the invariant culture, so the decimal separator is a point as the data
         // file needs.
         GUIUtility.systemCopyBuffer = string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "<Node xsi:type=\"CamTargetNode\" cameraX=\"{0:F}\" cameraY=\"{1:F}\" cameraZ=\"{2:F}\" cameraRotationX=\"{3:F}\" cameraRotationY=\"{4:F}\" cameraRotationZ=\"{5:F}\" />",
            pos.x, pos.y, pos.z, rot.x, rot.y, rot.z 
            );
    }

    /// <summary>
    /// Rounds to two decimals through an integer. For example, 12.3456 becomes 1234.56, rounds to
    /// 1235 and gives 12.35. ToString uses the current culture, unlike OnCopy.
    /// </summary>
    private string FloatToString(float value){
        return (Mathf.RoundToInt(value*100)/100f).ToString();
    }
}
