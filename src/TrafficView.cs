/*
 * Plays one traffic track by keeping one Movable per trace id under this transform and moving each
 * one every frame. Setting node resolves the TrafficNode and loads the prefab named by its mobile
 * type from Resources. Enable and disable register and unregister the view with MainNodeView. Once
 * the node is loaded, each step change rebuilds every movable's start pose and deltas from the
 * current and next step, and Update interpolates them by the node's progress. While recording,
 * every time a movable enters or leaves the main camera's viewport, the node time is logged under
 * its id.
 */
using UnityEngine;
using Model;
using System.IO;
using System.Collections.Generic;

/**
 * Класс для проигрывания одного трека трафика.
 * Время анимации продвигается каждый Update();
 */
public class TrafficView : NodeView {

    public char idPreffix;
    private bool _isRecording;
    /// <summary>
    /// Maps a movable id to the node times, in hundredths, at which its visibility flipped.
    /// </summary>
    public Dictionary<int, List<float>> camTrace = new Dictionary<int, List<float>>();

    private TrafficNode trafficNode;
    
    private Position[] currentPositions;
    private Position[] nextPositions;
    private List<Movable> movables = new List<Movable>();
    private Dictionary<int, Movable> movablesDict = new Dictionary<int, Movable>();

    private int stepIndex;
    private float progress;
    private GameObject prefab;
    private Camera cam;

    public override Node node {
        set {
            base.node = value;
            trafficNode = node as TrafficNode;
            if (trafficNode != null) {
                prefab = Resources.Load(
                    "Prefabs" + Path.AltDirectorySeparatorChar + trafficNode.mobileType) as GameObject;
                // Only the first character of the node's prefix is kept.
                idPreffix = trafficNode.idPrefix[0];
            }
        }
    }

    public bool isRecording {
        get {
            return _isRecording;
        }
        set {
            _isRecording = value;
            // Switching recording either way clears the log and marks every movable hidden, so the
            // first recorded frame logs each movable already in view as an entry.
            camTrace.Clear();
            foreach (Movable m in movables) {
                m.isVisible = false;
            }
        }
    }
    
    protected override void Start() {
        cam = Camera.main;
        base.Start();
    }

    /// <summary>
    /// Registers with the main view each time the view is enabled.
    /// </summary>
    void OnEnable() {
        MainNodeView.instance.AddTrafficView(this);
    }
    
    /// <summary>
    /// Pairs with the registration in OnEnable; the movables leave the registry with the view.
    /// </summary>
    void OnDisable() {
        MainNodeView.instance.RemoveTrafficView(this);
        // Iterates over a copy because Remove shrinks movables, and a List cannot change while
        // being enumerated.
        foreach (Movable m in movables.ToArray()) Remove(m);
    }

    private void SetupMovables() {
        if (trafficNode.steps == null) {
            throw new UnityException("id: " + node.id + "; no steps! " +
                                    "loaded: " + trafficNode.isLoaded + "; loading: " + trafficNode.isLoading);
        }
        
        stepIndex = trafficNode.stepIndex;
        Position[] currentPositions = trafficNode.steps[stepIndex].traces;
        // On the last step the current step also serves as the next one.
        Position[] nextPositions = trafficNode.steps[stepIndex +
                    (stepIndex < trafficNode.numSteps - 1? 1: 0)].traces;

        int id;
        Movable movable;
        Position nextPos;
        float dAngle;
            
        foreach (Position pos in currentPositions) {
            id = pos.id;
                
            // A leaving trace removes its movable; an id with no movable is ignored.
            if (pos.isLeaving) {
                if (movablesDict.ContainsKey(id)) {
                    Remove(movablesDict[id]);
                }
            } else {

                // An unseen id gets a new prefab instance, registered under the prefix and id and
                // parented without keeping its world pose.
                if (!movablesDict.ContainsKey(id)) {
                    movable = InstantiateUtil.AddPrefabView(
                                    prefab, trafficNode.idPrefix, id.ToString()).GetComponent<Movable>();
                    movable.id = id;
                    movable.transform.SetParent(transform, false);
                    movablesDict.Add(id, movable);
                    movables.Add(movable);
                } else {
                    movable = movablesDict[id];
                }
                
                // indexOfNext locates this trace's entry in the next step's array.
                nextPos = nextPositions[pos.indexOfNext];
                movable.startX = pos.x; movable.startZ = pos.y; movable.startAngle = pos.angle;
                movable.dX = nextPos.x - pos.x;
                movable.dZ = nextPos.y - pos.y;
                // Wraps the turn into the range -180 to 180 so it takes the short way: from 350 to
                // 10 the raw delta is -340, which becomes +20.
                dAngle = nextPos.angle - pos.angle;
                if (dAngle < -180) {
                    dAngle += 360;
                } else if (dAngle > 180) {
                    dAngle -= 360;
                }
                movable.dAngle = dAngle;
                // A movable counts as static if it moves less than 0.01 on both axes and turns
                // less than 1 degree.
                movable.isStatic = Mathf.Abs(movable.dX) < 0.01f && Mathf.Abs(movable.dZ) < 0.01f && Mathf.Abs(movable.dAngle) < 1f;
                
                // The trace's y coordinate maps to local z, and height stays 0.
                movable.transform.localPosition = new Vector3(pos.x, 0, pos.y);
                movable.transform.localRotation = Quaternion.Euler(new Vector3(0f, pos.angle));
            }
        }
    }
    
    /// <summary>
    /// Unregisters the movable from both collections and from InstantiateUtil before destroying its
    /// object.
    /// </summary>
    private void Remove(Movable movable) {
        movablesDict.Remove(movable.id);
        movables.Remove(movable);
        InstantiateUtil.RemoveViewById(trafficNode.idPrefix, movable.id.ToString());
        Destroy(movable.gameObject);
    }
    
    private void Update() {
        if (!trafficNode.isLoaded) return;
        
        // Start poses and deltas are rebuilt only when the node reports a new step, so they stay
        // fixed within a step.
        if (trafficNode.isStepChanged) {
            SetupMovables();
        }
        
        progress = trafficNode.progress;
        // анимация
        foreach (Movable m in movables) {
            // Linear interpolation: with startX 2, dX 4 and progress 0.25, x becomes 3.
            m.transform.localPosition =
                new Vector3(m.startX + m.dX * progress, 0, m.startZ + m.dZ * progress);
            // Rotation is written only for movables whose heading changes.
            if (m.dAngle != 0f) {
                m.transform.localRotation =
                    Quaternion.Euler(new Vector3(0f, m.startAngle + m.dAngle * progress));
            }
        }
        
        
        // проверка видимости в кадре
        // если изменяется - пишем, когда
        if (_isRecording) {
            Vector3 camPos;
            bool isVisible;
            foreach (Movable m in movables) {
                camPos = cam.WorldToViewportPoint(m.transform.position);                
                // Visible means strictly inside the viewport rectangle and in front of the camera.
                isVisible = camPos.x > 0 && camPos.x < 1 && camPos.y > 0 && camPos.y < 1 && camPos.z > 0;
                if (m.isVisible != isVisible) {
                    if (!camTrace.ContainsKey(m.id)) {
                        camTrace.Add(m.id, new List<float>());
                    }
                    // Rounds the time to hundredths: 12.346 becomes 1235, then 12.35.
                    camTrace[m.id].Add(Mathf.RoundToInt(trafficNode.time * 100) / 100f);
                    m.isVisible = isVisible;
                }
            }
        }
    }
}
