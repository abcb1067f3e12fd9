using UnityEngine;

public class progress : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// pr is expected in 0 to 1; the bar scales with it and shifts so its left edge stays at
    /// -0.285.
    /// </summary>
    public void show(float pr)
    {
        gameObject.SetActive(true);

        Transform child = transform.Find("progress");
        child.localScale = new Vector3(pr, 1, 1);
        child.localPosition = new Vector3(-0.285f + pr * 0.285f, 0, -0.1f);
    }

    public void stop()
    {
        gameObject.SetActive(false);
    }
    
    // Update is called once per frame
    void Update()
    {
        
    }
}
