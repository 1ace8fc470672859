using UnityEngine;
using UnityEngine.UI;
using Model;
using System.Collections.Generic;
using System.IO;

/*
 * Contains all other view and refreshes time slider
 * Controls camera move and zoom to agents
 */
public class MainNodeView : NodeView {

	public static MainNodeView instance; // singleton instance
	public PopupContainer popupContainer; // popup that contains info about clicked agents

	private MainNode mainNode;
	private GameObject progressAnim, resetView;
	private Slider timeSlider;
	private SliderHelper timeSliderHelper;
	private Text timer;
	public Slider speedSlider;
	private Text speedText;
	private float duration, time;
	private Camera cam;
	private CameraMoveController camController;
	private List<TrafficView> trafficViews = new List<TrafficView>();

	// on unit selection
	private CarCollider _selectedUnit;
	public CarCollider selectedUnit {
		get { return _selectedUnit; }
	    set {
			if (_selectedUnit == value) return;
            // remove animation from previusly selected agent
			if (_selectedUnit != null)
				_selectedUnit.isSelected = false;
            // animated selection
			_selectedUnit = value;		
			if (_selectedUnit != null) {
				_selectedUnit.isSelected = true;
				camController.zoomTo = _selectedUnit;
				resetView.SetActive(true);
				Debug.Log(_selectedUnit.name + " / " + time);
			} else {
				camController.zoomTo = null;
				resetView.SetActive(false);
			}
		}
	}
	    
	// camera recorder for simulation stats
	private bool _isRecording;
	public void AddTrafficView(TrafficView trafficView) {	
		trafficViews.Add(trafficView);
	}
	public void RemoveTrafficView(TrafficView trafficView) {		
		trafficViews.Remove(trafficView);
	}
       
    // running started recording cam data, stopped saves file to disc
	public bool isRecording {
		get { return _isRecording; }
		set {
			if (_isRecording == value) return;
			_isRecording = value;
			// This runs after _isRecording is set and before the traffic views stop, so the traces
			// are saved while they still hold data.
			DebugCam.instance.isRecording = value;
			if (!value)
				SaveCamTraces();
			foreach (TrafficView trafficView in trafficViews)
				trafficView.isRecording = value;
			mainNode.Play(0);
		}
	}

	// when recording stopped
	private void SaveCamTraces() {		
		// The log is overwritten on every save.
		StreamWriter writer = new StreamWriter(Application.dataPath + Path.DirectorySeparatorChar + "visibility.log");
		writer.WriteLine(DebugCam.instance.camData); // save where was the camera (static camera)
		foreach (TrafficView trafficView in trafficViews) {
			foreach (KeyValuePair<int, List<float>> pair in trafficView.camTrace) { // save data of which agents (their id) were visible
				writer.Write("\n" + trafficView.idPreffix + pair.Key + ": ");
				List<float> units = pair.Value;
				int u = units.Count;
				// The values come in start/end pairs. An odd trailing value is an open interval,
				// written as "start--...".
				for (int i = 0; i < u; i += 2) {
					if (i + 1 < u) {
						writer.Write(units[i] + "--" + units[i + 1] + ", ");
					} else {
						writer.Write(units[i] + "--...");
					}
				}
			}
		}
		writer.Close(); // close file
	}

	// initialization
	protected override void Start() {
		// Other views reach this object through instance, so it has to be set before they use it.
		instance = this;
		Transform canvasTransform = MainCanvas.instance.transform; // main canvas to put all gui in it
		progressAnim = canvasTransform.FindChild("ProgressAnim").gameObject; 
		Transform uiPlanel = canvasTransform.FindChild("UseCaseUI");
		timeSlider = uiPlanel.FindChild("TimeSlider").GetComponent<Slider>(); 
		timeSliderHelper = timeSlider.GetComponent<SliderHelper>(); // tells whether the user is dragging the slider
		timeSlider.onValueChanged.AddListener(OnSliderChange); 
		speedSlider = uiPlanel.FindChild("SpeedSlider").GetComponent<Slider>();
		speedSlider.onValueChanged.AddListener(OnSpeedChange);
		speedText = uiPlanel.FindChild("Speed").GetComponent<Text>();
		timer = uiPlanel.FindChild("Timer").GetComponent<Text>();
		resetView = uiPlanel.FindChild("ResetView").gameObject;
		resetView.GetComponent<Button>().onClick.AddListener(OnResetViewClick);
		popupContainer = canvasTransform.GetComponentInChildren<PopupContainer>(true);
		cam = Camera.main;
		camController = cam.GetComponent<CameraMoveController>();
		// The node is set before base.Start runs, because Start reads _node.
		node = Main.instance.mainNode;
		base.Start();
		mainNode = node as MainNode;
		duration = mainNode.duration;
		mainNode.isLoadingChange.AddListener(OnIsLoadingChange);
		mainNode.isPlayingChange.AddListener(OnIsPlayingChangle);
		if (DebugCam.instance != null)
			DebugCam.instance.saveButton.onClick.AddListener(OnSaveClick);
		OnIsLoadingChange(mainNode.isLoading);
		OnIsPlayingChangle(mainNode.isPlaying);
		mainNode.isSelected = true;
		mainNode.Play();
	}

	// camera recorded button clicked
	private void OnSaveClick() {
		Debug.Log("[click]");
		isRecording = !isRecording;
	}

	// agent follow button clicked
	private void OnResetViewClick() {
		selectedUnit = null;
	}

	// user changed time manually
	private void OnSliderChange(float value) {
		if (timeSliderHelper.isDown) {
			// Only drags by the user seek playback. Updates the slider makes itself in Update are
			// ignored.
			mainNode.Play(value * mainNode.duration);
		}
	}

	// user changed speed
	private void OnSpeedChange(float value) {
		// Time.timeScale also scales Time.time, so this changes playback speed and the flashing
		// rate of the lights.
		Time.timeScale = value;
		speedText.text = "SPEED x " + value.ToString("F3");
	}

	// load of data started / finished
	private void OnIsLoadingChange(bool isLoading) {
		if (isLoading) {
			if (!progressAnim.activeSelf)
				progressAnim.SetActive(true);
		} else {
			if (progressAnim.activeSelf)
				progressAnim.SetActive(false);
		}	
	}
	
	// playing state changed
	private void OnIsPlayingChangle(bool isPlaying) {
	}

	// update time and refresh ui
	void Update() {		
		if (mainNode.isLoading) { // update load start timer
			mainNode.RemoveLoadedTraces();
			// startTime is pushed forward while loading, so loading time is not counted as
			// playback time.
			mainNode.startTime += Time.deltaTime;
		} else if (mainNode.isPlaying) {			
			if (Time.time < mainNode.startTime) { // if start load start time, set time to 0 
				time = 0;
			} else
				time = Time.time - mainNode.startTime;			
			if (time >= duration) { // start from 0 agfter time is up
				// For example, with a duration of 60, a time of 61.5 wraps to 1.5.
				time %= duration;
				if (isRecording) { // on recored on loop stop recording
					isRecording = false;
				}
			}
			mainNode.time = time; // update time			
			if (!timeSliderHelper.isDown) // refresh slider
				timeSlider.value = time / duration;
		}
        // refresh ui timer
		int mins = Mathf.FloorToInt(time / 60);
		int secs = Mathf.FloorToInt(time % 60);
		int msecs = Mathf.FloorToInt((time * 1000) % 1000);
		timer.text = string.Format("{0:00}:{1:00}:{2:000}", mins, secs, msecs); 
	}
}
