using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A tutorial dialog: shown by activating its object, closed by code or, when its close type
/// says so, by the controller click.
/// </summary>
public class Dialog : MonoBehaviour
{
    public enum DialogCloseType
    {
        Code,
        Click
    }

    [SerializeField] private DialogCloseType _closeType = DialogCloseType.Click;
    [SerializeField] private UnityEvent _onClosed = new UnityEvent();

    public DialogCloseType CloseType
    {
        get { return _closeType; }
        set { _closeType = value; }
    }

    private void Update()
    {
        if (_closeType != DialogCloseType.Code && (GvrController.ClickButtonDown || Input.GetKeyDown(KeyCode.Space)))
        {
            Close();
        }
    }

    public void Close()
    {
        if (!gameObject.activeSelf) return;

        gameObject.SetActive(false);
        _onClosed.Invoke();
    }
}
