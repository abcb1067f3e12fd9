using UnityEngine;
public class freezer : MonoBehaviour
{
    public Transform player;
    private Rigidbody2D RB;
    // Start is called before the first frame update
    void Start()
    {
        RB = transform.GetComponent(typeof(Rigidbody2D)) as Rigidbody2D;
    }

    // Update is called once per frame
    void Update()
    {
        // Beyond 25 units from the player the body is frozen entirely; within range it moves but
        // never rotates.
        if((player.position - transform.position).magnitude > 25)
        {
            RB.constraints = RigidbodyConstraints2D.FreezeAll;
        }
        else{
            RB.constraints = RigidbodyConstraints2D.FreezeRotation;
        }
    }
}
