/*
 * Crop that grows in steps of 10 up to size 100, drawn at a scale of size/100 × 1.2 (size 10 gives
 * 0.12). Harvest hides it, disables its collider and returns its size. Between 60 and 89 seconds
 * later, Update revives it at size 10, and growth then resumes every 30 to 59 seconds.
 */
using UnityEngine;

public class Food : MonoBehaviour
{
    public Transform renderChild;

    private float growthTime = 0;
    private int size = 0;
    private SpriteRenderer r;
    private Collider2D c;
    private bool alive = true;

    void Awake() {
        size = 10;
        renderChild.localScale = Vector2.one * ((size / 100.0f) * 1.2f);
        growthTime = Time.time + 20 + Random.Range(0, 10);
        c = GetComponent<Collider2D>();
    }

    public void SetSize(int newSize) {
        size = newSize;
        renderChild.localScale = Vector2.one * ((size / 100.0f) * 1.2f);
    }

    void Update() {
        if ((size < 100 || !alive) && Time.time > growthTime) {
            if (!alive) {
                alive = true;
                renderChild.gameObject.SetActive(true);
                c.enabled = true;
                // Reset to 0 so the increment below brings a revived crop to exactly 10.
                size = 0;
            }
            
            size += 10;
            renderChild.localScale = Vector2.one * ((size / 100.0f) * 1.2f);
            growthTime = Time.time + 30 + Random.Range(0, 30);
        }
    }

    public int Harvest() {
        renderChild.gameObject.SetActive(false);
        c.enabled = false;
        growthTime = Time.time + 60 + Random.Range(0, 30);
        alive = false;
        return size;
    }
}
