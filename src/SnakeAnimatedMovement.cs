/*
 * Animates a UI snake: Update bobs this head and sways its z rotation with cosine waves, and Init
 * builds a trail of body parts behind it. Setup chooses the body palette and helmet sprite, either
 * at random from GameManager's skin lists or from its arguments. The first and third Setup
 * overloads also record the local pose that Update writes over. Init clears old parts, restarts
 * the palette walk, tints the head and starts createSnakeBody; RemoveBody stops that coroutine and
 * destroys the parts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Snake.Managers;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SnakeAnimatedMovement : MonoBehaviour
{
    private enum AnimationState { MoveToTarget, MmplitudeMovement}


    [Space]
    [Header("Snake Body")]
    [SerializeField] private Image body;
    [SerializeField] private Image helmet;
    [SerializeField] private SnakeBodyConfig bodyConfig;
    [SerializeField] private AnimatedBodyPart bodyPartPrefab;
    [SerializeField] private int bodyCount;

    [Header("Movement")]
    [SerializeField] private float bodyPartsdDelay = 1f;
    [SerializeField] private float amplitude = 10f;
    [SerializeField] private float omega = 1f;
    
    [Space]
    [Header("Rotation")]
    [SerializeField] private float rotationAmplitude = 10f;
    [SerializeField] private float rotationOmega = 1f;


    public List<AnimatedBodyPart> SnakeBodyPart { get; private set; }
    public float BodyPartsdDelay => bodyPartsdDelay;
    public int BodyCount => bodyCount;


    private float elapsedTime;
    /// <summary>
    /// Base local pose; Update overwrites only pos.y and rot.z, so the other axes keep what Setup
    /// captured.
    /// </summary>
    private Vector3 pos;
    private Vector3 rot;
    private int _currentMaterialIndex;
    private SnakeBodyConfig.GradientMove _snakeGradient;

    public void Update()
    {
        elapsedTime += Time.deltaTime;

        // With amplitude 10 and omega 1, y swings from 10 to -10 and back every 2π ≈ 6.28 s, while
        // the z rotation swings around -90 degrees by rotationAmplitude.
        float y = amplitude * Mathf.Cos(omega * elapsedTime);
        float z = (-90f) + rotationAmplitude * Mathf.Cos(rotationOmega * elapsedTime);
        pos.y = y;
        rot.z = z;

        transform.localPosition = pos;
        transform.localEulerAngles = rot;
    }

    public void Setup()
	{
        var skinIndex = UnityEngine.Random.Range(0, GameManager.Instance.SkinManager.Skins.SkinConfigs.Length);
        bodyConfig = GameManager.Instance.SkinManager.Skins.SkinConfigs[skinIndex].bodyConfig;

        var helmnetIndex = UnityEngine.Random.Range(0, GameManager.Instance.SkinManager.Helmets.HelmetConfigs.Length);
        helmet.sprite = GameManager.Instance.SkinManager.Helmets.HelmetConfigs[helmnetIndex].helmetSprite;

        pos = transform.localPosition;
        rot = transform.localEulerAngles;
    }

    public void Setup(Sprite helmetSprite)
	{
        helmet.sprite = helmetSprite;
    }

    public void Setup(SnakeBodyConfig bodyConfig,Sprite helmetSprite)
    {
        this.bodyConfig = bodyConfig;
        helmet.sprite = helmetSprite;

        pos = transform.localPosition;
        rot = transform.localEulerAngles;
    }

    public void Init()
	{
        RemoveBody();
        // Restarting at index 0 going up means the head always takes Colors[0] and the parts
        // continue from Colors[1].
        _currentMaterialIndex = 0;
        _snakeGradient = SnakeBodyConfig.GradientMove.up;
        setBodyColor(body);
        StartCoroutine(createSnakeBody());

    }
    public Vector3 GetPriviusBodyPartPosition(int index)
	{
        if(index == 0)
		{
            return transform.localPosition;
        }
        // Needs parts up to index-1 to be in the list already; createSnakeBody adds them in index
        // order.
        return SnakeBodyPart[index - 1].transform.localPosition;
	}

    private IEnumerator createSnakeBody()
    {
        if (SnakeBodyPart == null)
        {
            SnakeBodyPart = new List<AnimatedBodyPart>();
        }

        for (int i = 0; i < bodyCount; i++)
        {
            createBodyPart(i);
            yield return Yielders.FixedUpdate;
        }
    }

    private void createBodyPart(int index)
	{
        
        // Parented to the head's parent, so its localPosition is in the same space as the head's.
        var bodyPart = Instantiate(bodyPartPrefab, transform.parent);
        // With a gap of 1 and the head at local (0, 5), part 0 starts at (-1, 5), and part 1
        // starts one unit left of wherever part 0 is at that moment.
        bodyPart.transform.localPosition = GetPriviusBodyPartPosition(index) + bodyPartsdDelay * Vector3.left;
        bodyPart.Init(index, this);
        setBodyColor(bodyPart.Image);
        SnakeBodyPart.Add(bodyPart);
    }

    private void setBodyColor(Image image)
    {
        // Reads the colour, then steps the index: with four colors the sequence is
        // 0,1,2,3,2,1,0,1…, turning at each end, which assumes at least two colors.
        image.color = bodyConfig.Colors[_currentMaterialIndex];
        switch (_snakeGradient)
        {
            case SnakeBodyConfig.GradientMove.up:
                _currentMaterialIndex++;
                break;
            case SnakeBodyConfig.GradientMove.dowm:
                _currentMaterialIndex--;
                break;
        }

        if (_currentMaterialIndex <= 0)
        {
            _snakeGradient = SnakeBodyConfig.GradientMove.up;
        }
        else if (_currentMaterialIndex >= bodyConfig.Colors.Length - 1)
        {
            _snakeGradient = SnakeBodyConfig.GradientMove.dowm;
        }
    }

    public void RemoveBody()
    {
        // Stopping first keeps createSnakeBody from adding parts after the list is cleared.
        StopAllCoroutines();
        
        // When the list is null the lifted comparison is false, so nothing runs before the first
        // Init.
        for (int i = 0; i < SnakeBodyPart?.Count; i++)
        {
            Destroy(SnakeBodyPart[i].gameObject);
        }

        SnakeBodyPart?.Clear();
    }
}
