/*
 * Holds one plate-recognition result as plain strings and formats every field into one line for
 * status and file logs.
 */
namespace MrGrpcStreamView
{
	public class CarDetectedModel {
		public string uuid { get; set; }
		public string creditMonthUsed { get; set; }
		public string creditMothTotal { get; set; }
		public string dataType { get; set; }
		public string epochTime { get; set; }
		public string plate { get; set; }
		public string confidence { get; set; }

		public override string ToString()
		{
			return $"[uuid:{uuid}], [creditMonthUsed:{creditMonthUsed}], [creditMonthTotal:{creditMothTotal}], [datatype:{dataType}], [epochTime:{epochTime}]"
				+ $", [plate:{plate}], [confidence:{confidence}]";
		}
	}
}
