// Stand-in for MiniJSON: parsing is handed on to the framework's JavaScriptSerializer.
namespace MiniJSON {
	public static class Json {
		public static object Deserialize(string json) {
			return new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(json);
		}
	}
}
