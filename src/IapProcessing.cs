/*
 * Toggles a purchase overlay between a processing state, with its animation and label shown, and a
 * result-message state; CloseMessage hides the whole object.
 */
using UnityEngine;

public class IapProcessing : MonoBehaviour
{
    [SerializeField]
    private UILabel _purchaseMessage;
    [SerializeField]
    private UILabel _processingLabel;
    [SerializeField]
    private GameObject _processAnimation;


    /// <summary>
    /// Activates the root object first, so this works even while the overlay is hidden.
    /// </summary>
    public void ShowProcessing()
    {
        gameObject.SetActive(true);
        _processAnimation.SetActive(true);
        _processingLabel.gameObject.SetActive(true);
        _purchaseMessage.gameObject.SetActive(false);
    }

    public void ShowIapMessage(string message)
    {
        _processAnimation.SetActive(false);
        _processingLabel.gameObject.SetActive(false);
        _purchaseMessage.gameObject.SetActive(true);
        _purchaseMessage.text = message.ToUpper();
    }

    public void CloseMessage()
    {
        gameObject.SetActive(false);
    }
}
