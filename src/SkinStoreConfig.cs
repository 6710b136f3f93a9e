/*
 * Asset listing the skins for sale, each with a name, id, snake body config and coin price.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SkinStoreConfig", menuName = "Economy/Create SkinStoreConfig", order = 3)]
public class SkinStoreConfig : ScriptableObject
{
	public SkinConfig[] SkinConfigs;

	[System.Serializable]
	public struct SkinConfig {
		public string name;
		public string id;
		public SnakeBodyConfig bodyConfig;
		public int coins;
	}
}
