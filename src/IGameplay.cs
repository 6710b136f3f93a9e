/// <summary>
/// Match life cycle answered by the managers, the snake and its gun.
/// </summary>
public interface IGameplay
{
    void Play();

    void Replay();

    void GameOver();
}
