using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace MrGrpcStreamView
{
	/// <summary>
	/// Posts a frame to the plate-recognition service, whose address is the PlayerPrefs setting
	/// "detecturl", and calls back with its JSON list of cars, or with null when the call fails.
	/// </summary>
	public class DetectPlateJob
	{
		public const string DEFAULT_DETECT_URL = "http://localhost:8080/detect";

		public static DetectPlateJob Instance { get; } = new DetectPlateJob();

		private readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		public async Task GetCarInfo(byte[] image, Action<List<CarDetectedModel>> callback)
		{
			List<CarDetectedModel> result = null;
			try
			{
				string url = SingletonPattern<PlayerPrefsHelper>.Instance.GetString("detecturl", DEFAULT_DETECT_URL);
				HttpResponseMessage response = await http.PostAsync(url, new ByteArrayContent(image));
				response.EnsureSuccessStatusCode();
				result = JsonConvert.DeserializeObject<List<CarDetectedModel>>(await response.Content.ReadAsStringAsync());
			}
			catch (Exception ex)
			{
				Debug.LogError($"DetectPlateJob GetCarInfo failed : {ex.Message}");
			}
			callback(result);
		}
	}
}
