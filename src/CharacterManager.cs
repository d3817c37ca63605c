/*
 * Builds a wheel of nine runner characters around this object and lets the player spin it by touch
 * or mouse drag. The character nearest the front (lowest world z) becomes the selected one, and
 * the wheel then snaps to a whole segment. A paid roulette mode spins the wheel at random and
 * unlocks the character it lands on. The Buy button starts a store purchase, and the purchase
 * event unlocks the character. Ownership and the current choice live in ObscuredPrefs, and leaving
 * fades out and loads the gameplay scene.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Anima2D;
using System;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

public class CharacterManager : MonoBehaviour {
    public GameObject buttonBack, buttonBuy, buttonRoulette;
    public GameObject fader;
    public Text wormsTitle;
    public GameObject menu;
    public Text coinText;
    public GameObject progressBarPanel;

    GameObject spinnerRing;

    /// <summary>
    /// Sets both how many Runner prefabs are loaded (Runner0 to Runner8) and the wheel segment,
    /// 360/9 = 40 degrees.
    /// </summary>
    int totalChars = 9;
    float scaleUnselected = 0.5f, scaleSelected = 0.65f;

    bool isRoulette = false;
    /// <summary>
    /// wheelSpeed is the number of degrees taken off the wheel's Y rotation each frame. dragCoef
    /// multiplies it every frame: at 0.9 a speed of 10 becomes 9, then 8.1; at 0.99 the roulette
    /// coasts much longer.
    /// </summary>
    float wheelSpeed = 0, dragCoef = 0.9f;

    GameObject characterSelector;
    GameObject selectedCharacter;
    private int defCharacterIndex;

    /// <summary>
    /// AudioSource slots by index: 0 press, 1 release, 2 selection tick, 3 reveal, so the object
    /// needs at least four sources.
    /// </summary>
    public void ButtonPressed(BaseEventData data)
    {
        GetComponents<AudioSource>()[0].Play();
    }
    public void ButtonReleased(BaseEventData data)
    {
        GetComponents<AudioSource>()[1].Play();
    }

    Vector3 prevMousePos;

    static private Action ct;
    void Awake()
    {
        Debug.Log("character manager AWAKE");
        // When the noads flag is false, the coin panel is moved to y -190.
        coinText.text = "" + ObscuredPrefs.GetInt("coins");
        if(!ObscuredPrefs.GetBool("noads"))
            coinText.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(coinText.transform.parent.GetComponent<RectTransform>().anchoredPosition.x, -190);
        
    }

    void Start () {
        // Unsubscribed again in OnDestroy, so the persistent Purchaser keeps no handler of a
        // destroyed menu.
        GlobalManager.GetInstance().GetComponent<Purchaser>().BoughtEvent += PurchaserCallback;

        // Sorts transparent sprites by depth along the camera's view, so nearer wheel characters
        // draw over farther ones.
        Camera.main.transparencySortMode = TransparencySortMode.Orthographic;

        Debug.Log("character manager START ");

        characters = new List<GameObject>();

        characterSelector = this.gameObject;
        characterSelector.transform.parent = transform;

        float wheelLength = 2f;
        float Yshift = Mathf.PI / 2;
        int ii = 0;
        // Steps 2π/9 from -π/2. The 0.02 margin keeps float drift from adding a tenth pass, so ii
        // runs 0 to 8 and list order matches prefab number and ownership digit. Each character
        // sits on a circle of radius 2 in the XZ plane, and the first at (0, 0, -2) has the lowest
        // z.
        for (float currentAngle = -Yshift; currentAngle < Mathf.PI * 2 - Yshift-0.02f; currentAngle += Mathf.PI * 2 / totalChars)
        {
            var character = (GameObject)Instantiate(Resources.Load("Runner"+ii));
            // The preview copies keep no sounds, and animator speed 0 freezes each one until it is
            // selected.
            foreach (var a in character.GetComponents<AudioSource>())
                Destroy(a);

            character.GetComponent<Animator>().speed = 0;
            characters.Add(character);
            character.transform.position = new Vector3(
                Mathf.Cos(currentAngle) * wheelLength, 0, Mathf.Sin(currentAngle) * wheelLength);
            character.transform.parent = characterSelector.transform;

            character.transform.localScale = new Vector3(scaleUnselected, scaleUnselected, scaleUnselected);

            if (!IsCharacterAvailable(ii))
            {
                HideCharacter(character);
            }

            // A shadow child sits 0.9 below each character, and its Shadow component is removed so
            // only the object stays.
            var shadow = Instantiate(Resources.Load("Shadow")) as GameObject;
            shadow.transform.position = character.transform.position + Vector3.down * 0.9f;
            shadow.transform.parent = character.transform;
            shadow.transform.localScale = Vector3.one * 0.9f;
            Destroy(shadow.GetComponent<Shadow>());

            ii++;
        }

        SelectCharacter(characters[ObscuredPrefs.GetInt("currentCharacter")]);
        // Rotates the wheel by the stored index times 40 degrees. For example, index 3 gives 120
        // degrees, which brings that character to the front.
        characterSelector.transform.Rotate(new Vector3(0, Mathf.PI * 2 / totalChars * 180f / Mathf.PI * ObscuredPrefs.GetInt("currentCharacter"), 0));

        characterSelector.transform.localPosition = Vector3.zero;

        dragCoef = 0.9f;

        fader.SetActive(true);
        fader.GetComponent<Animator>().Play("FadeOut");
    }

    /// <summary>
    /// Tints locked characters dark grey (0.1) on every Anima2D sprite mesh under each child and on
    /// every SpriteRenderer.
    /// </summary>
    private void HideCharacter(GameObject character)
    {
        for (int j = 0; j < character.transform.childCount; j++)
        {
            var meshes = character.transform.GetChild(j).GetComponentsInChildren<SpriteMeshInstance>();
            foreach (var m in meshes)
            {
                m.color = new Color(0.1f, 0.1f, 0.1f);
            }
        }
        var sRenderers = character.GetComponentsInChildren<SpriteRenderer>();
        foreach (var s in sRenderers)
        {
            s.color = new Color(0.1f, 0.1f, 0.1f);
        }
    }
    /// <summary>
    /// Fades each renderer from the 0.1 grey to full white over 1.2 seconds, then plays reveal
    /// sound 3.
    /// </summary>
    private void ShowCharacter(GameObject character)
    {
        for (int j = 0; j < character.transform.childCount; j++)
        {
            var meshes = character.transform.GetChild(j).GetComponentsInChildren<SpriteMeshInstance>();
            foreach (var m in meshes)
            {
                LeanTween.value(this.gameObject, 0.1f, 1f, 1.2f).setOnUpdate(val =>
                {
                    m.color = new Color(val, val, val);
                }).setEase(LeanTweenType.easeInOutQuad);
            }
        }
        var sRenderers = character.GetComponentsInChildren<SpriteRenderer>();
        foreach (var s in sRenderers)
        {
            LeanTween.value(this.gameObject, 0.1f, 1f, 1.2f).setOnUpdate(val =>
            {
                s.color = new Color(val, val, val);
            }).setEase(LeanTweenType.easeInOutQuad);
        }

        GetComponents<AudioSource>()[3].Play();
    }

    /// <summary>
    /// Shrinks the previous choice and stops its animation, then enlarges and animates the new one.
    /// Cancelling tweens first keeps an older scale tween from fighting the new one.
    /// </summary>
    private void SelectCharacter(GameObject go)
    {
        Debug.Log("selectCharacter");
       
        if (selectedCharacter && selectedCharacter != go)
        {
            LeanTween.cancel(selectedCharacter);
            LeanTween.scale(selectedCharacter, new Vector3(scaleUnselected, scaleUnselected, scaleUnselected), 0.3f).setEase(LeanTweenType.easeInOutCubic);
            selectedCharacter.GetComponent<Animator>().speed = 0;
        }

        selectedCharacter = go;
        selectedCharacter.GetComponent<Animator>().speed = 1;
        LeanTween.cancel(selectedCharacter);
        LeanTween.scale(go, new Vector3(scaleSelected, scaleSelected, scaleSelected), 0.4f).setEase(LeanTweenType.easeInOutCubic);

        int characterIndex = characters.IndexOf(selectedCharacter);
        // Buy shows only for a locked character outside the roulette, and it is hidden again when
        // the store returns a null or empty price.
        buttonBuy.SetActive(!IsCharacterAvailable(characterIndex) && !isRoulette);

        if (buttonBuy.activeSelf)
        {
            string productId = Purchaser.kProductIDChar + characterIndex;
            buttonBuy.GetComponentInChildren<Text>().text = GlobalManager.GetInstance().GetComponent<Purchaser>().GetProductCost(productId);
            if (GlobalManager.GetInstance().GetComponent<Purchaser>().GetProductCost(productId) == null || GlobalManager.GetInstance().GetComponent<Purchaser>().GetProductCost(productId) == string.Empty)
            {
                buttonBuy.SetActive(false);
            }
        }

        // Only an owned character is written as the current choice, so scrolling past locked ones
        // leaves the saved choice unchanged.
        if(IsCharacterAvailable(characterIndex))
            ObscuredPrefs.SetInt("currentCharacter", characterIndex);

        // The tick sound plays 0.1 seconds later on its own coroutine.
        StartCoroutine("PlayTick");
    }

    IEnumerator PlayTick()
    {
        yield return new WaitForSeconds(0.1f);
        GetComponents<AudioSource>()[2].Play();
    }

    void Update () {
        if (spinnerRing != null)
            return;

        // During the roulette, input is ignored and only the random spin and drag move the wheel.
        if (!isRoulette)
        {
            //swipe
            if (Input.touchCount > 0)
            {
                var touch = Input.GetTouch(0);
                switch (touch.phase)
                {
                    case TouchPhase.Moved:
                        // Horizontal drag sets the speed directly: a 50-pixel move gives 5 degrees
                        // this frame, and it then decays.
                        wheelSpeed = touch.deltaPosition.x * 0.1f;
                        break;
                }
            }
            if (Input.GetMouseButtonDown(0))
            {
                prevMousePos = Input.mousePosition;
            }
            if (Input.GetMouseButton(0))
            {
                Vector3 deltaMousePos = Input.mousePosition - prevMousePos;
                wheelSpeed = deltaMousePos.x * 0.1f;
                prevMousePos = Input.mousePosition;
            }
        }

        characterSelector.transform.eulerAngles -= new Vector3(0, wheelSpeed, 0);
        wheelSpeed *= dragCoef;

        GameObject bestGo = null;
        // Each child's world rotation is reset to zero so the characters keep facing the camera
        // while the parent turns. The lowest-z child is the front candidate. Height follows depth
        // as -2.1 + 0.2 × depth from the camera, so a depth of 8 gives y -0.5 and farther
        // characters sit higher.
        for(int i =0; i < characterSelector.transform.childCount; i++)
        {
            GameObject go = characterSelector.transform.GetChild(i).gameObject;
            go.transform.eulerAngles = Vector3.zero;

            if (bestGo == null || bestGo.transform.position.z > go.transform.position.z) {
                bestGo = go;
            }

            float z = go.transform.position.z - Camera.main.transform.position.z;
            go.transform.position = new Vector3(go.transform.position.x, -2.1f + z * 0.2f, go.transform.position.z);
        }

        // Selection changes only when the candidate is strictly nearer than the current choice.
        if (bestGo.transform.position.z < selectedCharacter.transform.position.z) {
            SelectCharacter(bestGo);
        }

        float circleAngleSegment = Mathf.PI * 2 / totalChars * 180f / Mathf.PI;
        // Remainder of the wheel angle inside its current 40-degree segment.
        float angle = characterSelector.transform.eulerAngles.y % (circleAngleSegment);
        // Once released and slow, speed is recomputed every frame as a fraction of the distance to
        // the segment edge in the direction of travel. At y 95 with remainder 15 and positive
        // speed, the speed is 15/15 = 1, so y falls toward 80. A negative speed aims at the next
        // edge up. The roulette divides by 70 for a slower settle.
        if(Mathf.Abs(wheelSpeed) < 0.5f  && wheelSpeed !=0 && Input.touchCount == 0 && !Input.GetMouseButton(0))
        {
            float newAngle = wheelSpeed > 0 ? 
                characterSelector.transform.eulerAngles.y + angle :
                characterSelector.transform.eulerAngles.y - (circleAngleSegment) + angle;

            if(isRoulette)
                wheelSpeed = (newAngle - characterSelector.transform.eulerAngles.y) /70;
            else
                wheelSpeed = (newAngle - characterSelector.transform.eulerAngles.y) / 15;
        }

        // A wheel stopped more than 0.5 degrees off an edge gets a push toward the nearer edge. A
        // remainder of 10 out of 40 gives a speed of 10/15 ≈ 0.67 back toward the lower edge.
        if (!isRoulette && wheelSpeed == 0 && Input.touchCount == 0 && !Input.GetMouseButton(0) && angle > 0.5f && circleAngleSegment-angle > 0.5f)
        {
            float newAngle = angle < circleAngleSegment - angle ?
                characterSelector.transform.eulerAngles.y + angle :
                characterSelector.transform.eulerAngles.y - (circleAngleSegment) + angle;
            wheelSpeed = (newAngle - characterSelector.transform.eulerAngles.y) / 15;
        }

        // The roulette ends when the speed drops below 0.02 in magnitude. The speed is zeroed so
        // this runs once.
        if (isRoulette && Mathf.Abs(wheelSpeed)<0.02f && wheelSpeed != 0)
        {
            wheelSpeed = 0;
            Debug.Log("HANDLE RANDOM CHAR");
            HandleRandomCharacter();
        }
    }
    /// <summary>
    /// Remembers the saved choice and lengthens the coast. It spins in the negative direction at 9
    /// to 30 degrees per frame and takes charCost coins. The roulette button is offered only when
    /// OnEnable finds enough coins.
    /// </summary>
    public void RunRoulette()
    {
        defCharacterIndex = ObscuredPrefs.GetInt("currentCharacter");
        dragCoef = 0.99f;
        wheelSpeed = -UnityEngine.Random.Range(9f, 30f);
        isRoulette = true;
        ObscuredPrefs.SetInt("coins", ObscuredPrefs.GetInt("coins") - LevelManager.charCost);
        coinText.text = "" + ObscuredPrefs.GetInt("coins");
        buttonBuy.SetActive(false);
        buttonRoulette.SetActive(false);
        buttonBack.SetActive(false);
    }
    /// <summary>
    /// Spins the landed character once around Z. If it was already owned, the wheel turns back to
    /// the remembered index and the menu leaves after 2 seconds. Otherwise it is saved, unlocked
    /// and revealed, and OnSelectChar leaves after 3 seconds.
    /// </summary>
    private void HandleRandomCharacter()
    {
        dragCoef = 0.9f;

        LeanTween.rotateZ(selectedCharacter, 360, 1);
        
        int characterIndex = characters.IndexOf(selectedCharacter);
        if (IsCharacterAvailable(characterIndex))
        {
            LeanTween.rotateY(characterSelector, Mathf.PI * 2 / totalChars * 180f / Mathf.PI * defCharacterIndex, 0.3f).setEase(LeanTweenType.easeInOutQuad);
            Invoke("OnBack", 2);
        }
        else
        {
            ObscuredPrefs.SetInt("currentCharacter", characterIndex);

            makeCharacterAvailable(characterIndex);

            ShowCharacter(selectedCharacter);

            Invoke("OnSelectChar", 3);
        }
    }

    /// <summary>
    /// The product id is the prefix plus the selected index. The progress panel stays up until
    /// PurchaserCallback hides it.
    /// </summary>
    public void BuyCharacter()
    {
        string productId = Purchaser.kProductIDChar + characters.IndexOf(selectedCharacter);
        Debug.Log("buy product: " + productId);

        GlobalManager.GetInstance().GetComponent<Purchaser>().BuyProductID(productId);

        progressBarPanel.SetActive(true);
    }
    public void OnSelectChar()
    {
        ObscuredPrefs.SetInt("currentCharacter", characters.IndexOf(selectedCharacter));
        OnBack();
    }
    public void OnBack()
    {
        fader.SetActive(true);
        fader.GetComponent<Animator>().Play("FadeIn");
        // Loading waits 0.2 seconds so the fade-in can start first.
        LeanTween.delayedCall(0.2f, () =>
        {
            SceneManager.LoadScene("GamePlayScene");
        });
    }

    /// <summary>
    /// Reads the single digit after the product prefix, so a prefix followed by "4" gives 4. A
    /// failed parse leaves 0, and with index 0 it fails the 1 to 9 check and brings Buy back. The
    /// reveal acts on the currently selected character. A null id only restores Back and hides the
    /// progress panel.
    /// </summary>
    private void PurchaserCallback(string productId)
    {
        Debug.Log("purchaser callback");
        buttonBack.SetActive(true);
        if (productId != null)
        {
            int characterIndex=999;
            int.TryParse(productId.Substring(Purchaser.kProductIDChar.Length,1),out characterIndex);
            Debug.Log("charIndex???? " + characterIndex);
            if (characterIndex < 10 && characterIndex > 0)
            {
                Debug.Log("purchase successful, unlocking char " + characterIndex);
                buttonBuy.SetActive(false);
                makeCharacterAvailable(characterIndex);

                ShowCharacter(selectedCharacter);
            }
            else
                buttonBuy.SetActive(true);
        }
        progressBarPanel.SetActive(false);
    }

    /// <summary>
    /// Runs on every enable and clears any unfinished roulette state. On the first enable the wheel
    /// is not built yet, so Start sets its angle instead.
    /// </summary>
    private void OnEnable() {
        isRoulette = false;
        wheelSpeed = 0;
        buttonBack.SetActive(true);
        buttonBuy.SetActive(false);

        if(characterSelector != null)
            characterSelector.transform.eulerAngles = new Vector3(0, Mathf.PI * 2 / totalChars * 180f / Mathf.PI * ObscuredPrefs.GetInt("currentCharacter"), 0);

        bool canRunRoulette = ObscuredPrefs.GetInt("coins") >= (LevelManager.charCost);
        if (!canRunRoulette)
        {
            buttonRoulette.SetActive(false);
        }
        else
        {
            buttonRoulette.SetActive(true);
        }
    }

    /// <summary>
    /// character availability methods
    /// </summary>
    public static bool IsCharacterAvailable(int characterIndex)
    {
        // Ownership is one string with one digit per index, and a positive digit means owned. A
        // stored string shorter than 20 falls back to only character 0 being owned. characterIndex must
        // lie inside the string.
        string charaters = ObscuredPrefs.GetString("characters");
        if (charaters.Length < 20)
            charaters = "100000000000000000000000000000000";

        int res = 0;
        // A digit that does not parse leaves res at 0, so it counts as not owned.
        int.TryParse(charaters[characterIndex].ToString(), out res);
        return res > 0;
    }
    public static void makeCharacterAvailable(int characterIndex)
    {
        // Sets the digit at characterIndex to 1 and writes the string back. A short stored string is
        // first replaced by the default, so character 0 stays owned.
        string charaters = ObscuredPrefs.GetString("characters");
        if (charaters.Length < 20)
            charaters = "10000000000000000000000000000000";

        // Remove then Insert swaps exactly one character and keeps the length. For example,
        // "1000…" at index 3 becomes "1001…".
        charaters = charaters.Remove(characterIndex, 1);
        charaters = charaters.Insert(characterIndex, "1");
        ObscuredPrefs.SetString("characters", charaters);
    }
    /// <summary>
    /// Same steps as makeCharacterAvailable.
    /// </summary>
    public static void makeCharAvailable(int characterIndex)
    {
        string charaters = ObscuredPrefs.GetString("characters");
        if (charaters.Length < 20)
            charaters = "10000000000000000000000000000000";

        charaters = charaters.Remove(characterIndex, 1);
        charaters = charaters.Insert(characterIndex, "1");
        ObscuredPrefs.SetString("characters", charaters);
    }

    private void OnDestroy()
    {
        GlobalManager.GetInstance().GetComponent<Purchaser>().BoughtEvent -= PurchaserCallback;
    }

    /// <summary>
    /// Filled by Start in wheel order, so a list index is also the prefab number, the ownership
    /// digit and the product suffix.
    /// </summary>
    private List<GameObject> characters;
}
