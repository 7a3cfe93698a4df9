/*
 * Keeps the status messages in a list capped at MAX_LOG_COUNT and drives the DynamicScrollView on
 * the same GameObject by setting its totalItemCount. Rows then pull their data back through
 * GetItem, which returns null for any index out of range.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MrGrpcStreamView
{
	public class MosScrollVeiwItemContainer : MonoBehaviour
	{
		public int MAX_LOG_COUNT = 6;
		private List<StatusModel> dataList = new List<StatusModel>();
		private Mosframe.DynamicScrollView scrollView;

		public List<StatusModel> GetData()
		{
			return dataList;
		}

		public void InsertItem(int index, StatusModel item, bool shouldUpdateUI)
		{
			// Out-of-range indexes are clamped: negatives or an empty list give 0, and anything
			// past the end appends. For example, 10000 with 3 items becomes 3.
			if (index < 0 || dataList.Count < 1)
			{
				index = 0;
			}
			else if (index > dataList.Count - 1)
			{
				index = dataList.Count;
			}

			dataList.Insert(index, item);

			// Over the cap, the entry at the opposite end from the insert is dropped. A front
			// insert removes the last entry, and any other insert removes the first, so with a cap
			// of 6, appending a 7th removes index 0.
			if (dataList.Count > MAX_LOG_COUNT)
			{
				int removeIndex = 0;
				if (index == 0)
				{
					removeIndex = dataList.Count - 1;
				}
				dataList.RemoveAt(removeIndex);
				if (shouldUpdateUI)
				{
					GetScrollView()?.refresh();
				}
			}

			if (shouldUpdateUI)
			{
				Mosframe.DynamicScrollView tempView = GetScrollView();
				if (tempView != null)
				{
					tempView.totalItemCount = dataList.Count;
					if (dataList.Count > 6)
					{
						tempView.scrollToLastPos();
					}
				}
				else
				{
					Debug.LogError($"{GetType().Name} InsertItem DynamicScrollVeiw is NULL");
				}
			}
		}

		public void UpdateUI()
		{
			Mosframe.DynamicScrollView view = GetScrollView();
			view?.refresh();
			view.totalItemCount = dataList.Count;
			view?.scrollToLastPos();
		}

		public void ClearItem()
		{
			dataList.Clear();
			Mosframe.DynamicScrollView tempView = GetScrollView();
			if (tempView != null)
			{
				tempView.totalItemCount = 0;
			}
			else
			{
				Debug.LogError($"{GetType().Name} ClearItem DynamicScrollVeiw is NULL");
			}
		}

		public StatusModel GetItem(int index)
		{
			if (index < 0 || index > dataList.Count - 1)
			{
				return null;
			}
			return dataList[index];
		}

		/// <summary>
		/// Looked up once and cached.
		/// </summary>
		private Mosframe.DynamicScrollView GetScrollView()
		{
			if (scrollView == null)
			{
				scrollView = gameObject.GetComponent<Mosframe.DynamicScrollView>();
			}
			return scrollView;
		}
	}
}
