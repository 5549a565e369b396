using UnityEngine;

/// <summary>
/// Game Jolt for desktop builds: sends a round's score, and signs the player in and out for the
/// GameJolt_SignIn and GameJolt_SignOut buttons, reporting the state to GameManager.
/// </summary>
public class GameJoltController : MonoBehaviour
{
    private const string GuestName = "Guest";

    public void SubmitScore(int score)
    {
        GameJolt.ScoreServer.AddScore(score, GuestName);
    }

    public void SignIn()
    {
        GameJolt.ScoreServer.SignIn((bool success) => FindObjectOfType<GameManager>().ToggleGameJoltButtons(success));
    }

    public void SignOut()
    {
        GameJolt.ScoreServer.SignOut();
        FindObjectOfType<GameManager>().ToggleGameJoltButtons(false);
    }
}
