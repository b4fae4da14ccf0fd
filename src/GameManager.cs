/*
 * Switches which top-level screen is shown. Each Activate method first hides all four objects
 * through DeactivateAll and then shows only the ones for its state, so only one screen is visible
 * at a time. Quit ends the application.
 */
using UnityEngine;

public class GameManager : MonoBehaviour {

    public GameObject InGamePanel;
    public GameObject InMenuPanel;
    public GameObject ControlsPanel;
    public GameObject WorldObject;

    public void DeactivateAll()
    {
        if(InGamePanel != null)
        {
            InGamePanel.SetActive(false);
        }
        if (InMenuPanel != null)
        {
            InMenuPanel.SetActive(false);
        }
        if (ControlsPanel != null)
        {
            ControlsPanel.SetActive(false);
        }
        if (WorldObject != null)
        {
            WorldObject.SetActive(false);
        }
    }

    /// <summary>
    /// InGamePanel and WorldObject must be assigned here, because, unlike in DeactivateAll, they
    /// are used without a null check.
    /// </summary>
    public void ActivateGame()
    {
        DeactivateAll();
        InGamePanel.SetActive(true);
        WorldObject.SetActive(true);
    }

    public void ActivateMenu()
    {
        DeactivateAll();
        InMenuPanel.SetActive(true);
    }

    public void ActivateControls()
    {
        DeactivateAll();
        ControlsPanel.SetActive(true);
    }

    public void Quit()
    {
        Application.Quit();
    }
}
