using System.Collections;
using UnityEngine;

/// <summary>
/// Shows on the hub the glyph of the last solved puzzle: the pattern that Controller.ExitLevel
/// copied and shrunk under glyphToSpawn.
/// </summary>
public class Glyphinator : MonoBehaviour
{
    const float SPAWN_TIME = 0.5f;

    public static Glyphinator instance;

    public GameObject glyphParentHexPrefab;
    public GameObject glyphToSpawn;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Hides the board (the console that opens next brings it back), grows the glyph from nothing
    /// to its size, then clears glyphToSpawn.
    /// </summary>
    public IEnumerator SpawnGlyph()
    {
        HubScreenEffects.ResetLevelSelect();
        Vector3 scale = glyphToSpawn.transform.localScale;
        glyphToSpawn.transform.localScale = Vector3.zero;
        glyphToSpawn.SetActive(true);
        for (float time = 0; time < SPAWN_TIME; time += Time.deltaTime)
        {
            glyphToSpawn.transform.localScale = Vector3.Lerp(Vector3.zero, scale, time / SPAWN_TIME);
            yield return null;
        }
        glyphToSpawn.transform.localScale = scale;
        glyphToSpawn = null;
    }
}
