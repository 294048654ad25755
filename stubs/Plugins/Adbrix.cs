// Stand-in for the IGAWorks Adbrix analytics SDK for Android: nothing is sent, each call is logged.
using UnityEngine;

namespace IgaworksUnityAOS {
	public class IgaworksUnityPluginAOS {
		public static class Adbrix {
			public static void buy(string productName) {
				Debug.Log("[Adbrix] buy " + productName);
			}
		}
	}
}
