/*
 * Asset holding the helmet catalogue, where each entry gives a helmet's display name, id, sprite,
 * coin price and layer.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HelmetStoreConfig", menuName = "Economy/Create HelmetStoreConfig", order = 4)]
public class HelmetStoreConfig : ScriptableObject{

	public HelmetConfig[] HelmetConfigs;

	[System.Serializable]
	public struct HelmetConfig {
		public string name;
		public string id;
		public Sprite helmetSprite;
		public int coins;
		public HelmetLayer Layer; 

		public enum HelmetLayer { 
			HelmetDown,
			HelmetUp
		}
	}
}
