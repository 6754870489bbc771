/*
 * Mirrors the queen's food total and the guard, harvester and builder counts into UI text every
 * frame, and shows the win or lose panel when asked.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUI : MonoBehaviour {
    public Text foodText;
    public Text hCount;
    public Text wCount;
    public Text gCount;
    public Queen queen;
    public GameObject win;
    public GameObject lose;
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        // Text is assigned only when the value has changed, so unchanged labels are not rewritten
        // every frame.
        if (foodText.text != queen.totalFood.ToString())
            foodText.text = queen.totalFood.ToString();

        if (gCount.text != Guard.guardList.Count.ToString())
            gCount.text = Guard.guardList.Count.ToString();
        if (hCount.text != Harvester.count.ToString())
            hCount.text = Harvester.count.ToString();
        if (wCount.text != Builder.count.ToString())
            wCount.text = Builder.count.ToString();
    }

    public void YouWin() {
        win.SetActive(true);
    }

    public void YouLose() {
        lose.SetActive(true);
    }
}
