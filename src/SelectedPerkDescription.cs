/*
 * Shows a perk's asset name and moves to the button's world x, with y and z set to zero.
 */
using THUtils;
using UnityEngine;
using UnityEngine.UI;

public class SelectedPerkDescription : Singleton<SelectedPerkDescription>
{
    [SerializeField]
    private Text _text;

    public void SetText(PerkBase perk, RectTransform perkButton)
    {
        _text.text = perk.name;
        transform.position = new Vector3(perkButton.transform.position.x, 0, 0);
    }
}
