using UnityEngine;

namespace MrGrpcStreamView
{
	/// <summary>
	/// The screen's menu button; ResetView puts its menu back to closed.
	/// </summary>
	public class ScreenMenuButton : MonoBehaviour
	{
		public GameObject menu;

		public void ResetView()
		{
			menu.SetActive(false);
		}
	}
}
