/// <summary>
/// Callbacks an object implements to follow the game's start, end and continue.
/// </summary>
public interface GameSubscriber
{
    void gameStart();
    void gameOver();
    void gameContinue();
    void offGame();
    void onGame();
}
