/*
 * Tunable gameplay values kept as a ScriptableObject asset. GameManager exposes it as Configs, and
 * StormManager reads the storm radii and the game timer from it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Gameplay Configs", menuName = "Snake/GameplayConfigs", order = 1)]
public class GameplayConfigs : ScriptableObject
{
    public float gameTimer = 90;

    public float stormRadiusMin = 5;
    public float stormRadiusMax = 80;

    public float snakeSpeed = 5;
    public float bodyFollowSpeed = 2.5f;
    public float runMultiplier = 4;
    public float snakeRotationSensitivity = 30f;
    public float snakeRotationSensitivityAI = 2f;
    public float inStormTime = 2;
    public float portalGunShotDistance = 10;
}
