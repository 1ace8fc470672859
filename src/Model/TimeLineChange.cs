/*
 * Flat binary record of one line's start or end.
 */
namespace Model {

	public class TimeLineChange {
		public float time;
		public string id1Preffix;
		public int id1;
		public string id2Preffix = " ";
		public int id2;
		public int styleId;

		public TimeLineChange() { }
	
	}
}
