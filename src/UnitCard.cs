 /*
  * Shows one unit as a card: name, tier, class, stat sliders, kill stats, lock state, a new tag
  * and a 3D model. Awake builds a separate view object from prefabView and drives it only through
  * BroadcastMessage calls (CreateView, SetupView, SetupColor, SetScale), which UnitView3D handles;
  * OnDestroy removes it. Setup must run before the info methods, because they all read desc.
  * Update eases the image, name and model toward 2.4 times scale when the card is highlighted and
  * unlocked, and toward 1 otherwise.
  */
 using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;

public class UnitCard : MonoBehaviour {
    public Image flagImage;
    public RawImage targetImage;
    public GameObject lockObject;
    public GameObject newObject;
    public GameObject progressObject;
    public GameObject starRoot;

	[FormerlySerializedAs("prefabRTUnit")]
	public GameObject prefabView;
	private GameObject viewObject;

	[HideInInspector]
	public int unitId;

	private Description desc;

	public bool showChildNew = false;

	/// <summary>
	/// Relies on Awake having created viewObject, and toggles it only when the state changes.
	/// </summary>
	public void ActivateTarget(bool active) {
		if (viewObject.activeSelf != active)
			viewObject.SetActive(active);
	}
		
    void Awake()
    {
		// Created without a parent; UnitView3D.CreateView reparents it under TankDesk, so it isn't
		// removed with the card unless OnDestroy does it.
		viewObject = GameObject.Instantiate (prefabView, transform.position, Quaternion.identity);
		viewObject.BroadcastMessage ("CreateView", targetImage);
    }

	void OnDestroy() {
		Destroy (viewObject);
	}

    bool highlighted;
    float scaleVelocity;
    const float HIGHTLIGHT_SCALE = 2.4f;
	public void SetHighlighted(bool highlighted) {
        this.highlighted = highlighted;
	}


    public void Update () {

        float scale = 1.0f;
        if (highlighted && (lockObject == null || !lockObject.activeSelf))
            scale = HIGHTLIGHT_SCALE;

        float smoothTime = 0.1f;
        float deltaTime = 0.05f;
        float currentScale = targetImage.GetComponent<RectTransform>().localScale.x;
        // A fixed 0.05 s step is passed instead of the frame time, so the easing moves the same
        // amount each frame at any frame rate.
        float newScale = Mathf.SmoothDamp(currentScale, scale, ref scaleVelocity, smoothTime, Mathf.Infinity, deltaTime);
        // Once the scale is within 0.01 of the target no more updates are made.
        if (System.Math.Abs(currentScale - scale) < 0.01f)
            return;

        targetImage.GetComponent<RectTransform>().localScale = new Vector3(newScale, newScale, 1);
        // The Name child is scaled by the same factor; the model gets it through SetScale, where
        // it is multiplied by modelScale.
        Transform name = transform.Find("Name");
        name.GetComponent<RectTransform>().localScale = new Vector3(newScale, newScale, 1);

        viewObject.BroadcastMessage("SetScale", newScale, SendMessageOptions.DontRequireReceiver);

    }

    /// <summary>
    /// True once the image scale is within 0.01 of 2.4, the same tolerance at which Update stops.
    /// </summary>
    public bool isHightlightComplete() {
        return Mathf.Abs(targetImage.GetComponent<RectTransform>().localScale.x - HIGHTLIGHT_SCALE) < 0.01f;
    }

	/// <summary>
	/// Loads desc first, because the three setup steps all depend on it.
	/// </summary>
	public void Setup(int unitId) {
		this.unitId = unitId;
		this.desc = Global.desc.get (this.unitId);

		SetupBasicInfo();
		SetupDetailInfo();
		SetLocked();
	}

	/// <summary>
	/// A missing child is ignored, so a card without some labels still sets the others.
	/// </summary>
	private static void SetLabel(Transform transform, string objectPath, string value) {
		Transform t = transform.Find (objectPath);
		if (t == null) 
			return;

		GameObject labelObject = t.gameObject;
		if (labelObject != null) {
			labelObject.GetComponent<Text>().text = value;
		}
	}

	/// <summary>
	/// Maps the value from the min/max range onto a score from 1 to 10, clamped at both ends; for
	/// example, a range of 100 to 300 and a value of 200 give 5.5. The score is returned even when
	/// the slider child is missing.
	/// </summary>
	private static void SetSlider(Transform transform, string objectPath, float value, Vector2 minMaxValue, out float scoreValue) {
		scoreValue = Mathf.Lerp (1, 10, Mathf.InverseLerp (minMaxValue.x, minMaxValue.y, value));
		Transform t = transform.Find (objectPath);
		if (t == null)
			return;

		GameObject sliderObject = t.gameObject;
		if (sliderObject != null) {
			Slider slider = sliderObject.gameObject.GetComponent<Slider> ();
			slider.minValue = 0;
			slider.maxValue = 10;
			slider.value = scoreValue;
		}
	}

	/// <summary>
	/// Slider shows the base stat. RealSlider shows the equipped value, or gets 0 when equipment
	/// adds nothing; 0 lands on the low end when it is at or below the range minimum. The Value
	/// label shows the base score to one decimal.
	/// </summary>
	private static void SetSliderValue(Transform transform, string objectPath, float value, float equippedValue, Vector2 minMaxValue) {
		float scoreValue;
		SetSlider (transform, objectPath + "/Slider", value, minMaxValue, out scoreValue);

		float realScoreValue;
		SetSlider (transform, objectPath + "/RealSlider", value == equippedValue ? 0:equippedValue, minMaxValue, out realScoreValue);

		SetLabel (transform, objectPath + "/Value", string.Format ("{0:0.0}", scoreValue));
	}

    public void MovePosition(Vector2 newPosition) {
        GetComponent<RectTransform>().anchoredPosition = newPosition;
        viewObject.transform.localPosition = newPosition;
    }

	/// <summary>
	/// Takes the first mounted item of the given type on desc's unit and returns the larger of its
	/// level and the promote level; promote 2 with a level 3 armor gives 3. With no such item, a
	/// negative promote level becomes 0.
	/// </summary>
	public int GetEquipmentLevel(int unitId, EQUIP_TYPE type) {
		int promoteLevel = PopupDetail.GetPromoteLevel (unitId);

		var equipments = Global.userData.inventory.Where (e => (e.mounted_in != null && e.mounted_in.Value == desc.id) && (Global.desc.getEquipment (e.eid).type == type));
		if (equipments.Count () == 0)
			return Mathf.Max (promoteLevel, 0);

		return Mathf.Max (promoteLevel, Global.desc.getEquipment (equipments.First ().eid).level);
	}

	public void SetupBasicInfo() {
		SetLabel (transform, "Name", desc.name);
		SetLabel (transform, "Tier", "Tier " + desc.tier);
		viewObject.BroadcastMessage ("SetupView", desc.prefab_name);

		SetupStars ();
	}

	/// <summary>
	/// Stars come from the first mounted promoter, or 0 without one; nothing happens if there is no
	/// starRoot.
	/// </summary>
	private void SetupStars() {
		if (starRoot) {
			var equipments = Global.userData.inventory.Where (e => (e.mounted_in != null && e.mounted_in.Value == desc.id) && (Global.desc.getEquipment (e.eid).type == EQUIP_TYPE.PROMOTER));
			int count = equipments.Count () > 0 ? Global.desc.getEquipment (equipments.First ().eid).stars : 0;
			UICommon.AddStars (starRoot, count, true);
		}
	}

	public void SetupDetailInfo() {
        // The flag loads only while its image is shown; a country with no sprite hides the flag
        // object.
        if (flagImage!=null && flagImage.IsActive())
        {
            Sprite sprite = Resources.Load("sprite/flags/" + desc.country, typeof(Sprite)) as Sprite;
            if (sprite != null)
            {
                flagImage.sprite = sprite;
            }
            else
            {
                flagImage.gameObject.SetActive(false);
            }
        }

        // An unknown type code leaves the Class label unchanged.
        if (desc.type == "H") {
			SetLabel (transform, "Class", "Heavy");
		}
		else if(desc.type == "L") {
			SetLabel (transform, "Class", "Light");
		} else if(desc.type == "M") {
			SetLabel (transform, "Class", "Medium");
		}
		else if(desc.type == "D") {
			SetLabel (transform, "Class", "Destroyer");
		}
		else if(desc.type == "S") {
			SetLabel (transform, "Class", "SPG");
		}

		// HP is boosted by armor, damage per minute by the reloader, and speed by the promote
		// level alone.
		SetSliderValue (transform, "HP", desc.HP, desc.RealHP (GetEquipmentLevel (desc.id, EQUIP_TYPE.ARMOR)), Global.desc.minMax.HP);
		SetSliderValue (transform, "DMG", desc.DPM, desc.RealDPM (GetEquipmentLevel (desc.id, EQUIP_TYPE.RELOADER)), Global.desc.minMax.DPM);
		SetSliderValue (transform, "SPD", desc.SPEED, desc.RealSPEED (PopupDetail.GetPromoteLevel (desc.id)), Global.desc.minMax.SPEED);
		
		if (Global.userData.unitStat.ContainsKey (desc.id)) {
			UnitStatistics stat = Global.userData.unitStat [desc.id];
			SetLabel (transform, "Kill/Value", stat.kill.ToString());
			SetLabel (transform, "Death/Value", stat.death.ToString());
			// One decimal place, e.g. 7 kills and 2 deaths give 3.5; zero deaths show N/A instead
			// of dividing.
			string kd = stat.death == 0 ? "N/A" : string.Format ("{0:0.0}", (float)stat.kill / stat.death);
			SetLabel (transform, "KD/Value", kd);
		} else {
			SetLabel (transform, "Kill/Value", "0");
			SetLabel (transform, "Death/Value", "0");
			SetLabel (transform, "KD/Value", "N/A");
		}
        RefreshNewTag();

        SetLabel (transform, "Max Speed", string.Format("{0:0.0}", desc.max_speed));
        SetLabel (transform, "range", string.Format("{0:0.0}", desc.range));
        SetLabel (transform, "Sight", string.Format("{0:0.0}", desc.sight));
        SetLabel (transform, "Reload", string.Format("{0:0.0}", desc.reload_speed));

        SetLabel (transform, "Rotation", string.Format("{0:0.0}", desc.rotation_speed));
    }


	/// <summary>
	/// Shows only a positive gap, with a plus sign and two decimals (5.5 to 6.25 gives +0.75);
	/// otherwise the label is cleared.
	/// </summary>
	private void SetBonusLabel(string labelName, float scoreHP, float realScoreHP) {
		float gap = realScoreHP - scoreHP;
		if (gap > 0)
			SetLabel (transform, labelName, string.Format ("+{0:0.00}", gap));
		else
			SetLabel (transform, labelName, string.Empty);
	}

    public void RefreshNewTag()
    {
        bool isNew = false;
        // A unit counts as new when it has never been played, unlocks from another unit and is
        // unlocked; the initial unit is excluded.
        if (!Global.userData.unitStat.ContainsKey(desc.id) &&
            desc.unlock_by.Length > 0 && 
            !desc.isLocked &&
            desc.id!=PopupSelect.INITIAL_ID)
        {
            isNew = true;
        }

        // With showChildNew, the tag also appears when any unit reachable through upgrades passes
        // the same test.
        if (showChildNew && !desc.isLocked && hasNewChild(desc.id))
        {
            isNew = true;
        }

        if (newObject != null)
        {
            newObject.gameObject.SetActive(isNew);
        }
    }

    /// <summary>
    /// Searches depth-first through PopupUpgrade.GetNextIds and returns at the first unlocked,
    /// unplayed unit that unlocks from another. The loop variable hides the desc field.
    /// </summary>
    bool hasNewChild(int unitId)
    {
        var nextDescriptions = PopupUpgrade.GetNextIds(unitId);
        foreach (var desc in nextDescriptions)
        {
            if (desc.unlock_by.Length > 0 && !desc.isLocked && !Global.userData.unitStat.ContainsKey(desc.id))
            {
                return true;
            }
            if (hasNewChild(desc.id) == true)
            {
                return true;
            }
        }

        return false;
    }

	public void SetLocked() {

        // Locked models are tinted black and unlocked ones white.
        bool locked = !desc.isUnlockedInTree;
        viewObject.BroadcastMessage("SetupColor", locked ? Color.black : Color.white);

		if (lockObject != null) {
            lockObject.SetActive(locked);
            if (locked)
            {
                // The text and progress come from the tree entry that blocks this unit. A NaN
                // progress hides the bar; otherwise 0.42, for example, shows as 42 percent.
                var lockDesc = desc.LockedDescriptionInTree;
                SetLabel(lockObject.transform, "Text", lockDesc.GetLockDescriotion());

                if(progressObject) {
                    float progress = lockDesc.GetUnlockProgress();
                    if (float.IsNaN(progress)) {
                        progressObject.SetActive(false);
                    }
                    else {
                        progressObject.SetActive(true);
                        progressObject.GetComponent<Slider>().value = progress;
                        string value = string.Format("{0:P0}", progress);
                        progressObject.transform.Find("ProgressText").GetComponent<Text>().text = value;
                    }
                }
            }
        }
	}

	public void OnLoginSuccess() {
		SetLocked ();
	}

	public void OnInventoryChanged() {
		SetupStars ();
	}

	/// <summary>
	/// Checks the object itself, then each ancestor up to the root; returns null when go is null or
	/// none of them has T.
	/// </summary>
	public static T FindInParents<T>(GameObject go) where T : UnityEngine.Component
	{
		if (go == null)
			return null;

		var comp = go.GetComponent<T> ();

		if (comp != null)
			return comp;

		Transform t = go.transform.parent;
		while (t != null && comp == null) {
			comp = t.gameObject.GetComponent<T> ();
			t = t.parent;
		}

		return comp;
	}

	/// <summary>
	/// Builds a detail panel from the Resources prefab and sets it up for the unit; placing it is
	/// up to the caller.
	/// </summary>
	public static GameObject NewPopupDetail(int unitId) {
		UnityEngine.Object prefab = Resources.Load ("Prefabs/UI/DetailPanel");
		GameObject instance = GameObject.Instantiate (prefab) as GameObject;
		PopupDetail detail = instance.GetComponent<PopupDetail> ();

		detail.Setup (unitId);
		return instance;
	}

    /// <summary>
    /// A card that shows the new tag and has no stats calls Reset for its unit and redraws the tag.
    /// Then the selection goes to OnSelectUnit on this object or a parent.
    /// </summary>
    public void OnSelect() {
        if(newObject != null && newObject.gameObject.activeSelf && !Global.userData.unitStat.ContainsKey(unitId)) {
            Global.userData.Reset(unitId);
            RefreshNewTag();
        }

        SendMessageUpwards("OnSelectUnit", unitId);
    }

}
