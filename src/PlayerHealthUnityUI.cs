using UnityEngine;
using THUtils;
using UnityEngine.UI;

public class PlayerHealthUnityUI : MonoBehaviour
{
    private void OnEnable()
    {
        // Fill is the share of health left, e.g. 30 of 120 gives 0.25.
        GetComponent<Image>().fillAmount = PhysicsPlayer.Instance.Health / PhysicsPlayer.Instance.MaxHealth;
    }
}
