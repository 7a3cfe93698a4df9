/*
 * Renders one row of the status list in a Mosframe dynamic scroll view. When the view asks for a
 * row index, it fetches that StatusModel from the container and sets the text, plus the icon and
 * tint chosen by message type. A row whose index has no data is hidden.
 */
using UnityEngine;
using Mosframe;
using TMPro;

namespace MrGrpcStreamView
{
	public class Item_Status : MonoBehaviour, IDynamicScrollViewItem
	{
		private int dataIndex = -1;

		public MosScrollVeiwItemContainer itemContainer;
		public TMP_Text txtMessage;
		public UnityEngine.UI.Image icon;
		public Sprite iconSprError;
		public Sprite iconSprWarning;
		public Sprite iconSprInfo;
		public Color colorError;
		public Color colorWarning;
		public Color colorInfo;
		public void onUpdateItem(int index)
		{
			if (itemContainer != null)
			{
				// A negative index leaves the row unchanged.
				if (index > -1)
				{
					dataIndex = index;
					StatusModel data = itemContainer.GetItem(index);
					if (data != null)
					{
						txtMessage.text = data.Message;
						// Types other than error and warning fall through to the info look.
						switch (data.MessageType)
						{
							case StatusModel.MSG_TYPE_ERROR:
								icon.sprite = iconSprError;
								icon.color = colorError;
								break;
							case StatusModel.MSG_TYPE_WARNING:
								icon.sprite = iconSprWarning;
								icon.color = colorWarning;
								break;
							default:
								icon.sprite = iconSprInfo;
								icon.color = colorInfo;
								break;
						}
					}
					else
					{
						gameObject.SetActive(false);
						Debug.LogError("Item_Status data by index is NULL");
					}
				}
			}
			else
			{
				Debug.LogError($"{GetType().Name} MosScrollViewContainer is NULL");
			}
		}
	}
}
