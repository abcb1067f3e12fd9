/*
 * Moves the player by adding forces while keys are held: w pushes up by flspeed, a and d push
 * sideways by 4, and s adds nothing. Speed is capped at 10, and the rounded tile position is kept
 * in x and y.
 */
using UnityEngine;

public class plmove : MonoBehaviour
{
    public int x;
    public int y;
    private Rigidbody2D RB;
    public float flspeed;

    private float maxSpeed;

    // Start is called before the first frame update
    void Start()
    {
        maxSpeed = 10;
        flspeed = 10;
        RB = transform.GetComponent(typeof(Rigidbody2D)) as Rigidbody2D;
    }

    // Update is called once per frame
    void Update()
    {
        // The cap runs before this frame's forces take effect, so speed can exceed 10 until the
        // next frame's check.
        if(RB.velocity.magnitude > maxSpeed)
        {
            RB.velocity = RB.velocity.normalized * maxSpeed;
        }


        x = stRound(transform.position.x);
        y = stRound(transform.position.y);
        if(Input.GetKey("w"))
        {
            up();
        }
        if(Input.GetKey("a"))
        {
            left();
        }
        if(Input.GetKey("s"))
        {
            down();
        }
        if(Input.GetKey("d"))
        {
            right();
        }
    }

    void up()
    {
        RB.AddForce(new Vector2(0, flspeed));
    }

    void down()
    {

    }

    void left()
    {
        RB.AddForce(new Vector2(-4, 0));
    }

    void right()
    {
        RB.AddForce(new Vector2(4, 0));
    }

    int stRound(float num)
    {
        return num<0 ? (int)(num-0.5) : (int)(num+0.5);
    }
}
