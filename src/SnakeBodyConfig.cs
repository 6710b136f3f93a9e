/*
 * Asset data for a snake skin: a material, the palette body parts step through, an orb sprite and
 * a gradient direction.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SnakeBodyConfig", menuName = "Snake/Create SnakeBodyConfig", order = 1)]
public class SnakeBodyConfig : ScriptableObject
{
	public enum GradientMove { up,dowm}
	
	public Material Material;
	public Color[] Colors = new Color[8] ;
	public Sprite OrbSprite;
	public GradientMove GradientMoveing;

}
