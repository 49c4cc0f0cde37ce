using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Represents a menu page and its associated interactions.
/// </summary>
public class MenuPage : MonoBehaviour
{
    #region Public Fields
    /// <summary>
    /// The object to select when no other object is selected in this page.
    /// </summary>
    public GameObject InitialSelection;
    /// <summary>
    /// The target menu page when the back button is pressed.
    /// </summary>
    public string BackTarget;
    #endregion

    #region Private Fields
    /// <summary>
    /// The last saved selected object in this page.
    /// </summary>
    private GameObject _savedSelection;
    #endregion

    #region Unity Callbacks
    /// <summary>
    /// Initializes the menu page.
    /// </summary>
    private void Awake()
    {
        // Until a selection is saved, loading falls back to InitialSelection.
        _savedSelection = InitialSelection;
    }
    #endregion

    #region Interface
    /// <summary>
    /// Saves the currently selected object.
    /// </summary>
    public void SaveSelection()
    {
        if (EventSystem.current != null)
        {
            // This may store null when nothing is selected, and LoadSelection then falls back to
            // InitialSelection.
            _savedSelection = EventSystem.current.currentSelectedGameObject;
        }
    }

    /// <summary>
    /// Stores the given object as the selection to restore, without consulting the event system.
    /// </summary>
    public void ForceSaveSelection(GameObject go)
    {
        _savedSelection = go;
    }

    /// <summary>
    /// Restores the currently selected object.
    /// </summary>
    public void LoadSelection()
    {
        if (EventSystem.current != null)
        {
            if (_savedSelection == null)
            {
                _savedSelection = InitialSelection;
            }

            // An inactive saved object is not selected, and the current selection stays as it is.
            // A null saved object clears the selection.
            if (_savedSelection == null || _savedSelection.activeInHierarchy)
            {
                EventSystem.current.SetSelectedGameObject(_savedSelection, null);
            }
        }
    }

    /// <summary>
    /// Navigates to the back-target menu page.
    /// </summary>
    public void GoBack()
    {
        // An empty BackTarget means the page has no back navigation.
        if (!string.IsNullOrEmpty(BackTarget))
        {
            GameMenu.Instance.ChangePage(BackTarget);
        }
    }
    #endregion
}
