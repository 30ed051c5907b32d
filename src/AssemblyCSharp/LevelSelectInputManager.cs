/*
 * Turns left mouse clicks on the hub screen into LevelManager actions. While
 * LevelManager.inputEnabled is set, Update casts a ray from the main camera through the cursor. It
 * passes the name of the first collider hit to PerformInteraction, which routes by that name. The
 * console, the level select button and the background respond only while the console is closed,
 * and any other name is tried as a level tile while level select is open.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public class LevelSelectInputManager : MonoBehaviour
    {
        private static Camera cam;

        private void Awake()
        {
            cam = Camera.main;
        }

        private void Update()
        {
            if (LevelManager.inputEnabled && Input.GetMouseButtonDown(0))
            {
                RaycastHit hit;
                if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit))
                {
                    PerformInteraction(hit.transform.gameObject.name, hit.transform.gameObject);
                }
            }
        }

        private void PerformInteraction(string hitName, GameObject hitObject)
        {
            switch (hitName)
            {
                case "consoleImage":
                    if (!LevelManager.instance.consoleExpanded)
                    {
                        // Disabling the collider takes the console image out of later raycasts, so
                        // further clicks pass through to whatever lies behind it.
                        StoryConsole.consoleButton.enabled = false;
                        LevelManager.instance.OnConsoleClicked();
                    }
                    break;
                case "levelSelect":
                    if (!LevelManager.instance.consoleExpanded)
                    {
                        LevelManager.instance.OnLevelSelectButtonClicked();
                    }
                    break;
                case "backgroundImage":
                    if (!LevelManager.instance.consoleExpanded)
                    {
                        LevelManager.instance.OnDeselectButtonClicked();
                    }
                    break;
                default:
                    if (LevelManager.instance.levelSelectExpanded)
                    {
                        LevelSelectHex levelHex = hitObject.transform.GetComponent<LevelSelectHex>();
                        if (levelHex != null)
                        {
                            // Only UNLOCKED and COMPLETED tiles start a puzzle, and both branches
                            // do the same thing. LOCKED and SELECTED tiles are ignored, and so is
                            // any hit object without a LevelSelectHex.
                            if (levelHex.levelStatus == LevelSelectHex.LevelStatus.UNLOCKED)
                            {
                                LevelManager.instance.StartCoroutine(HubScreenEffects.StartPuzzleEffect(hitName, LevelManager.StartScene));
                                LevelManager.instance.StartCoroutine(HubScreenEffects.SelectLevelEffect(hitObject.transform));
                            }
                            else if (levelHex.levelStatus == LevelSelectHex.LevelStatus.COMPLETED)
                            {
                                LevelManager.instance.StartCoroutine(HubScreenEffects.StartPuzzleEffect(hitName, LevelManager.StartScene));
                                LevelManager.instance.StartCoroutine(HubScreenEffects.SelectLevelEffect(hitObject.transform));
                            }
                        }
                    }
                    break;
            }
        }
    }
}
