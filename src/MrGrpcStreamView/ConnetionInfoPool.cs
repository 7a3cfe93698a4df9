using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MrGrpcStreamView
{
	/// <summary>
	/// The hosts used before, kept one a line in the PlayerPrefs setting "hosts". Sits on the
	/// list object that ShowList and HideList open and close.
	/// </summary>
	public class ConnetionInfoPool : MonoBehaviour
	{
		public TMP_Text txtHosts;

		public void SaveHost(string host)
		{
			List<string> hosts = GetHosts();
			if (!hosts.Contains(host))
			{
				hosts.Add(host);
				SingletonPattern<PlayerPrefsHelper>.Instance.SetString("hosts", string.Join("\n", hosts));
			}
		}

		public void ShowList()
		{
			txtHosts.text = string.Join("\n", GetHosts());
			gameObject.SetActive(true);
		}

		public void HideList()
		{
			gameObject.SetActive(false);
		}

		private List<string> GetHosts()
		{
			string saved = SingletonPattern<PlayerPrefsHelper>.Instance.GetString("hosts", "");
			return new List<string>(saved.Split('\n', StringSplitOptions.RemoveEmptyEntries));
		}
	}
}
