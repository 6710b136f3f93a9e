/// <summary>
/// Driver of one snake, the player's or an AI's; the network scripts reach the snake through it.
/// </summary>
public interface ISnake
{
    /// <param name="isRemote"> true for a copy of a snake that another client owns </param>
    void Init(PhotonView view, string id, int index, string skinID, bool isRemote, bool isBoosted);

    void OnDie();

    void OnTrigger(string colTag, int orbFactor = 0);

    void ChangeMovementState(SnakeController.MovementState state);
}
