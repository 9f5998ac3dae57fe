/*
 * Displays one perk as a clickable button: SetPerk fills the mesh, the localized name and
 * description texts and an optional extra description instance, and a click passes the stored perk
 * to PerkManager.UsePerk. Pointer enter and exit play start and end clips and start or stop a
 * looping hover clip, and OnDisable also stops that loop and destroys the extra description.
 * SetSelectedMode turns the button into a display of an already chosen perk by activating extra
 * objects and lifting the description into its own sorted canvas.
 */
using DG.Tweening;
using THUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PerkButton : MonoBehaviour, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler
{
    [SerializeField]
    private MeshFilter _perkMeshFilter = null;
    [SerializeField]
    [FormerlySerializedAs("_perkName")]
    private Text _perkDescription = null;
    [SerializeField]
    private GameObject[] _selectedPerkActivateObjects;
    [SerializeField]
    private Transform _additionalDescriptionParent = null;
    private Transform _additionalDescriptionInstance = null;
    [SerializeField]
    private Text[] _perkNameText = null;
    [SerializeField]
    private AudioClip _hoverStart = null;
    [SerializeField]
    private AudioClip _hoverLoop = null;
    [SerializeField]
    private AudioClip _hoverEnd = null;
    [SerializeField]
    private AudioClip _selected = null;

    private PerkBase _perk;
    public PerkBase Perk => _perk;


    private Button _button;
    private Canvas _canvas;

    private void Awake()
    {
        _button = GetComponent<Button>();

        if (_button != null)
        {
            // Perk is read at click time, so a click before SetPerk passes null.
            _button.onClick.AddListener(() =>
            {
                PerkManager.Instance.UsePerk(Perk);
            });

        }
    }

    protected virtual void OnEnable()
    {
        CanvasGroup canvasGroup = GetComponentInChildren<CanvasGroup>(true);

        if (canvasGroup != null)
        {
            // Alpha is reset to zero on every enable and this class never raises it; the group
            // stays inactive until a perk is set.
            canvasGroup.alpha = 0;
            canvasGroup.gameObject.SetActive(Perk != null);
        }
        
    }

    protected virtual void OnDisable()
    {
        AudioManager.Instance.StopLoopingEffect(_hoverLoop);
        if (_additionalDescriptionInstance != null)
        {
            // Removes the extra description created by SetPerk so it does not outlive this enable
            // cycle.
            Destroy(_additionalDescriptionInstance.gameObject);
        }
    }
    public void SetPerk(PerkBase perk)
    {
        _perk = perk;
        _perkMeshFilter.mesh = perk.Mesh;
        if (_perkDescription != null)
        {
            // Keys are built from the asset name; for example, a perk named Haste reads
            // Perk.Haste.Description and Perk.Haste.DisplayName.
            _perkDescription.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Perk." + perk.name + ".Description");
        }

        if (_perkNameText != null)
        {
            for (int i = 0; i < _perkNameText.Length; i++)
            {
                _perkNameText[i].text = SmartLocalization.LanguageManager.Instance.GetTextValue("Perk." + perk.name + ".DisplayName");
            }
        }

        CanvasGroup canvasGroup = GetComponentInChildren<CanvasGroup>(true);
        if (canvasGroup != null)
            canvasGroup.gameObject.SetActive(true);

        if (perk.AdditionalDescriptionContentPrefab != null && _additionalDescriptionParent != null)
        {
            _additionalDescriptionInstance = Instantiate(perk.AdditionalDescriptionContentPrefab, _additionalDescriptionParent);

            // Position and rotation are zeroed against the parent, while scale is taken from the
            // prefab.
            _additionalDescriptionInstance.localPosition = Vector3.zero;
            _additionalDescriptionInstance.localRotation = Quaternion.identity;
            _additionalDescriptionInstance.localScale = perk.AdditionalDescriptionContentPrefab.localScale;
            
        }
    }

    public void SetSelectedMode()
    {
        for (int i = 0; i < _selectedPerkActivateObjects.Length; i++)
        {
            _selectedPerkActivateObjects[i].SetActive(true);
        }


        // The canvas is added only on the first call; later calls only reactivate the objects
        // above.
        if (_canvas != null)
            return;

        // Force Canvas re-sorting
        _canvas = _perkDescription.transform.parent.gameObject.AddComponent<Canvas>();
        // Override sorting at order 100 draws the description's parent above other elements of the
        // enclosing canvas; this needs _perkDescription assigned.
        _canvas.overrideSorting = true;
        _canvas.sortingOrder = 100;
    }

    public void DisableButton()
    {
        // Looks the Button up again instead of using the field from Awake; this needs a Button on
        // this object.
        _button = GetComponent<Button>();
        _button.interactable = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        AudioManager.Instance.PlayEffect(_hoverStart, transform.position);
        // Starts _hoverLoop with an extra true argument; OnPointerExit and OnDisable stop it
        // through StopLoopingEffect.
        AudioManager.Instance.PlayEffect(_hoverLoop, transform.position, true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        AudioManager.Instance.PlayEffect(_hoverEnd, transform.position);
        AudioManager.Instance.StopLoopingEffect(_hoverLoop);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        AudioManager.Instance.PlayEffect(_selected, transform.position);
    }
}
