using UnityEngine;

/// <summary>
/// One slice of the rotating world, holding trash on its left or right side. GameManager sets
/// RotPosition (0 is the slice in front of the truck) and flags every slice on each move; a slice
/// that wrapped to the back (11) clears its scene and draws new trash. Each side drawn for a slice
/// that is still to reach position 0 is added to GameManager.Positionlist, so the list holds the
/// sides in the order the slices arrive in front of the truck.
/// </summary>
public class WorldSliceController : MonoBehaviour
{
    public int RotPosition;
    public bool SpawnTrash;
    public bool ClearScene;
    public string TrashSide;
    public bool FluffyInHeaven;

    private GameManager _gameManager;

    private void Start()
    {
        _gameManager = FindObjectOfType<GameManager>();
        DrawTrash(RotPosition != 0);
    }

    private void Update()
    {
        if (ClearScene && RotPosition == 11)
        {
            FluffyInHeaven = false;
        }

        if (SpawnTrash && RotPosition == 11)
        {
            DrawTrash(true);
        }

        ClearScene = false;
        SpawnTrash = false;
    }

    private void DrawTrash(bool ahead)
    {
        TrashSide = UnityEngine.Random.Range(0, 2) == 0 ? "left" : "right";
        if (ahead)
        {
            _gameManager.Positionlist.Add(TrashSide);
        }
    }

    public void SendFluffytoHeaven(int _)
    {
        FluffyInHeaven = true;
    }
}
