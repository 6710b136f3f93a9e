using UnityEngine;


/// <summary>
/// This class manages skins in the gmae
/// </summary>
public class SkinManager : MonoBehaviour
{
    /// <summary>
    /// Holds All config for body skins
    /// </summary>
    [SerializeField]
    private SkinStoreConfig skinConfigs;


    /// <summary>
    /// Holds All config for helmet skins
    /// </summary>
    [SerializeField]
    private HelmetStoreConfig helmetConfigs;


    /// <summary>
    /// Holds All config for body skins
    /// </summary>
    public SkinStoreConfig Skins { get { return skinConfigs; } }


    /// <summary>
    /// Holds All config for helmet skins
    /// </summary>
    public HelmetStoreConfig Helmets { get { return helmetConfigs; } }


    [Space]
    [Header("Defaults")]
    /// <summary>
    /// Default Body config
    /// </summary>
    [SerializeField]
    private SkinStoreConfig.SkinConfig defaultBody;

    public SkinStoreConfig.SkinConfig DefaultBody { get { return defaultBody; } }


    /// <summary>
    /// Default helmet
    /// </summary>
    [SerializeField]
    private HelmetStoreConfig.HelmetConfig defaultHelmet;

    public HelmetStoreConfig.HelmetConfig DefaultHelmet { get { return defaultHelmet; } }

    /// <summary>
    /// Finds body configuration by its Id and returns it.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public SnakeBodyConfig GetBodyConfigById(string id)
    {
        // The default body is returned when no id matches, including a null or unknown saved id.
        SnakeBodyConfig bodyConfig = defaultBody.bodyConfig;

        // The loop does not stop at a match, so with duplicate ids the last entry wins.
        for (int i = 0; i < skinConfigs.SkinConfigs.Length; i++)
        {
            if (skinConfigs.SkinConfigs[i].id == id) {
                bodyConfig = skinConfigs.SkinConfigs[i].bodyConfig;
            }
        }

        return bodyConfig;

    }

    /// <summary>
    /// Finds Skin Config in config list
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public SkinStoreConfig.SkinConfig GetSkinById(string id)
    {
        SkinStoreConfig.SkinConfig skinConfig = defaultBody;

        for (int i = 0; i < skinConfigs.SkinConfigs.Length; i++)
        {
            if (skinConfigs.SkinConfigs[i].id == id)
            {
                skinConfig = skinConfigs.SkinConfigs[i];
            }
        }

        return skinConfig;

    }


    /// <summary>
    /// Finds Helmet Config by its id
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public HelmetStoreConfig.HelmetConfig GetHelmetByID(string id)
    {
        // A fresh default is built here, unlike the body lookup, so only the default sprite is
        // copied and the layer is forced to HelmetDown.
        HelmetStoreConfig.HelmetConfig helmetConfig = new HelmetStoreConfig.HelmetConfig();
        helmetConfig.helmetSprite = defaultHelmet.helmetSprite;
        helmetConfig.Layer = HelmetStoreConfig.HelmetConfig.HelmetLayer.HelmetDown;

        for (int i = 0; i < helmetConfigs.HelmetConfigs.Length; i++)
        {
            if (helmetConfigs.HelmetConfigs[i].id == id)
            {
                // Config entries are copied in whole, so a match also brings that entry's own
                // layer.
                helmetConfig = helmetConfigs.HelmetConfigs[i];
            }
        }

        return helmetConfig;

    }


    public string GetCurrentBodyID()
    {
        return Snake.Managers.GameManager.Instance.GameData.currentSkinID;
    }

    public string GetCurrentHelmetID()
    {
        return Snake.Managers.GameManager.Instance.GameData.currentHelmetID;
    }


    /// <summary>
    /// Reurns Current body config by the id saved in GameManager load data!
    /// </summary>
    /// <returns> A configuration for snake's body skin! </returns>
    public SnakeBodyConfig GetCurrentBodyConfig()
    {
        SnakeBodyConfig bodyConfig = defaultBody.bodyConfig;

        // Reads the saved skin id from GameManager, so GameData must be loaded before this runs.
        string id = Snake.Managers.GameManager.Instance.GameData.currentSkinID;

        for (int i = 0; i < skinConfigs.SkinConfigs.Length; i++)
        {
            if(skinConfigs.SkinConfigs[i].id == id)
            {
                bodyConfig = skinConfigs.SkinConfigs[i].bodyConfig;
            }
        }

        return bodyConfig;
    }


    /// <summary>
    /// Returns Current helmet sprite by the id saved in GameManager load data.
    /// </summary>
    /// <returns> The sprite of the snake's current helmet! </returns>
    public Sprite GetCurrentHelmetSprite()
    {
        Sprite helmetSprite = defaultHelmet.helmetSprite;

        string id = Snake.Managers.GameManager.Instance.GameData.currentHelmetID;

        for (int i = 0; i < helmetConfigs.HelmetConfigs.Length; i++)
        {
            if (helmetConfigs.HelmetConfigs[i].id == id)
            {
                helmetSprite = helmetConfigs.HelmetConfigs[i].helmetSprite;
            }
        }

        return helmetSprite;
    }

}
