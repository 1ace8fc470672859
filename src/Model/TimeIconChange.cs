/*
 * Flat record of one icon event for the binary format, built from an interval's entity identity
 * plus a time and operation; the icon id overload serves ADD and REMOVE, and CLEAR goes without an
 * id.
 */
namespace Model {

	public class TimeIconChange {
		public float time;
		public string idPreffix;
		public int id;
		public char operation;
		public int iconId;

		public TimeIconChange() { }

		public static TimeIconChange GetByIconChange(IconsChange iconsChange, float time, char operation, int iconId) {
			var tic = GetByIconChange(iconsChange, time, operation);
			tic.iconId = iconId;
			return tic;
		}

		public static TimeIconChange GetByIconChange(IconsChange iconsChange, float time, char operation) {
			return new TimeIconChange {
				time = time,
				operation = operation,
				idPreffix = iconsChange.id1Preffix,
				id = iconsChange.id1
			};
		}
	}
}
