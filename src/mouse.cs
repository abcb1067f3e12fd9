/*
 * Runs the player's per-frame play on a tile map. It picks the neighbouring tile the mouse points
 * at, applies the selected tool to it, and tracks money, oxygen and battery, which are shown on
 * two progress bars. Update scans the 3×3 tiles around the player to decide whether oxygen and
 * battery refill. Tool use and resource changes run only on ticks more than 0.025 seconds apart.
 * Keys 1–3 switch tools and dim the other icons, e enters or leaves the drill, and oxygen falling
 * below zero loads the GameOver scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class mouse : MonoBehaviour
{
    private int playerx;
    private int playery;
    private Transform actionblock;
    /// <summary>
    /// Seconds since the last resource/tool tick; it is reset to 0 after each tick, so a held
    /// button acts at most once every 0.025 s.
    /// </summary>
    private float cd;
    public mapdraw map;
    private int money;
    public TextMeshProUGUI moneytext;
    public Transform Drill;
    private bool indrill;
    public progress ox;
    public progress bat;
    private float oxy;
    private float batt;
    /// <summary>
    /// Divisor on oxygen drain. With 5, each tick out of air removes 0.002, so a full tank lasts
    /// 500 ticks, which is at least 12.5 s.
    /// </summary>
    private float omod;
    private float batmod;
    /// <summary>
    /// Low-oxygen warning flags. They start false and are re-armed while oxygen is above 0.5, 0.2
    /// and 0.1, so each plays the warning once per downward crossing.
    /// </summary>
    private bool fifty;
    private bool twenty;
    private bool ten;
    public Image digtool;
    public Image pipetool;
    public Image comptool;
    public AudioClip getmoney;
    public AudioClip placetile;
    public AudioClip lowoxy;
    private AudioSource sound;

    enum weapons {dig, buildpipe, buildcomp};

    private weapons weapon;

    private float x;
    private float y;

    // Start is called before the first frame update
    void Start()
    {
        sound = gameObject.GetComponent(typeof(AudioSource)) as AudioSource;
        oxy = 1;
        batt = 1;
        omod = 5;
        batmod = 1;
        indrill = false;
        money = 0;
        cd = 0;
        actionblock = transform.Find("action");
        actionblock.gameObject.SetActive(true);
        weapon = weapons.dig;
        playerx = stRound(transform.position.x);
        playery = stRound(transform.position.y);
        digtool.color = new Color(1, 1, 1, 1);
        pipetool.color = new Color(1, 1, 1, 0.3f);
        comptool.color = new Color(1, 1, 1, 0.3f);
    }

    // Update is called once per frame
    void Update()
    {
        bool inair = false;
        bool inpipe = false;
        for(int i = playerx-1; i <= playerx+1; i++)
        {
            for(int j = playery-1; j <= playery+1; j++)
            {
                landtype used = map.getat(i,j).GetComponent(typeof(landtype)) as landtype;
                // A surrounding tile that passes either mask test sets both flags here, so a
                // single matching tile in the 3×3 block refills both oxygen and battery.
                if(0xEC == (used.Data & 0xFC) || 0xF0 == (used.Data & 0xF0))
                {
                    inair = true;
                    inpipe = true;
                    if(16 == (used.Data & 16))
                        inpipe = true;
                }
            }
        }
        moneytext.text = money.ToString();
        cd += Time.deltaTime;
        playerx = stRound(transform.position.x);
        playery = stRound(transform.position.y);
        x = Camera.main.ScreenToWorldPoint(Input.mousePosition).x;
        y = Camera.main.ScreenToWorldPoint(Input.mousePosition).y;
        // Atan2 with the arguments swapped gives the bearing clockwise from straight up. Pointing
        // right gives about 1.57, and straight down gives about ±3.14.
        float angle = Mathf.Atan2(x - transform.position.x, y - transform.position.y);
        GameObject target = gettarget(playerx, playery, angle);
        actionblock.position = new Vector3(target.transform.position.x, target.transform.position.y, -1);

        // Distance from a point one unit above the drill's origin; entering the drill needs it to
        // be 3 or less.
        float distance = (transform.position - Drill.position - new Vector3(0,1,0)).magnitude;

        if(indrill == true)
        {
            transform.position = new Vector3(Drill.position.x, Drill.position.y, 1);
        }

        // The else stops one key press from entering and then leaving at once: after enterdrill
        // sets indrill, the second test is skipped this frame.
        if(Input.GetKeyDown("e")&& distance <=3 && indrill == false)
        {
            enterdrill();
        }
        else if(Input.GetKeyDown("e") && indrill == true)
        {
            exitdrill();
        }

        if(cd > 0.025 && indrill == false)
        {
            if(inpipe)
            {
                batt += 0.01f;
                if(batt>1)
                    batt = 1;
            }
            if(inair)
            {
                oxy += 0.01f;
                if(oxy>1)
                    oxy = 1;
            }
            else
            {
                oxy -= 0.01f/omod;
                if(fifty && oxy<0.5f)
                {
                    sound.PlayOneShot(lowoxy, 1.0f);
                    fifty = false;
                }
                if(oxy>0.5f)
                    fifty = true;
                if(twenty && oxy<0.2f)
                {
                    sound.PlayOneShot(lowoxy, 1.0f);
                    twenty = false;
                }
                if(oxy>0.2f)
                    twenty = true;

                if(ten && oxy<0.1f)
                {
                    sound.PlayOneShot(lowoxy, 1.0f);
                    ten = false;
                }
                if(oxy>0.1f)
                    ten = true;

                if(oxy<0)
                {
                    oxy = 0;
                    SceneManager.LoadScene("GameOver");
                }
            }
            if(Input.GetMouseButton(0) && weapon == weapons.dig)
            {
                click(target);
            }
            if(Input.GetMouseButton(0) && weapon == weapons.buildpipe)
            {
                bp(target);
            }
            // The else binds only to this tool test. Right-click therefore changes the target tile
            // with any tool, except while the build-component tool is used with the left button.
            if(Input.GetMouseButton(0) && weapon == weapons.buildcomp)
            {
                bc(target);
            }
            else if(Input.GetMouseButton(1))
            {
                click2(target);
            }
            cd = 0;
        }
        if(cd > 0.025 && indrill == true)
        {
            oxy += 0.01f;
            if(oxy > 1)
                oxy = 1;
            // Battery drains 0.002 per drill tick with batmod 1, so a full charge allows 500 ticks
            // of drilling. It refills 0.01 per tick only outside the drill, next to a matching
            // tile.
            if(batt > 0  && Input.GetMouseButton(0))
            {
                Drillaction();
                batt -= 0.002f/batmod;
                if(batt<0)
                    batt = 0;
            }
            cd = 0;
        }

        if(Input.GetKeyDown("1"))
        {
            weapon = weapons.dig;
            digtool.color = new Color(1, 1, 1, 1);
            pipetool.color = new Color(1, 1, 1, 0.3f);
            comptool.color = new Color(1, 1, 1, 0.3f);
        }

        if(Input.GetKeyDown("2"))
        {
            weapon = weapons.buildpipe;
            digtool.color = new Color(1, 1, 1, 0.3f);
            pipetool.color = new Color(1, 1, 1, 1);
            comptool.color = new Color(1, 1, 1, 0.3f);
        }
        if(Input.GetKeyDown("3"))
        {
            weapon = weapons.buildcomp;
            digtool.color = new Color(1, 1, 1, 0.3f);
            pipetool.color = new Color(1, 1, 1, 0.3f);
            comptool.color = new Color(1, 1, 1, 1);
        }

        bat.show(batt);
        ox.show(oxy);
    }

    /// <summary>
    /// Undoes enterdrill by restoring collision and physics, then places the player 1.8 left of and
    /// 1.2 above the drill so they leave beside it.
    /// </summary>
    void exitdrill()
    {
        CapsuleCollider2D playercol = transform.GetComponent(typeof(CapsuleCollider2D)) as CapsuleCollider2D;
        Rigidbody2D plr = transform.GetComponent(typeof(Rigidbody2D)) as Rigidbody2D;

        playercol.enabled = true;
        plr.isKinematic = false;
        transform.position = new Vector3(Drill.position.x-1.8f, Drill.position.y+1.2f, Drill.position.z);
        actionblock.gameObject.SetActive(true);
        indrill = false;
    }

    /// <summary>
    /// Hides the target marker, makes the body kinematic and turns its collider off so physics no
    /// longer moves it; Update then snaps the player onto the drill at z 1 every frame.
    /// </summary>
    void enterdrill()
    {
        actionblock.gameObject.SetActive(false);
        Rigidbody2D plr = transform.GetComponent(typeof(Rigidbody2D)) as Rigidbody2D;
        plr.isKinematic = true;
        indrill = true;
        CapsuleCollider2D playercol = transform.GetComponent(typeof(CapsuleCollider2D)) as CapsuleCollider2D;
        playercol.enabled = false;
    }

    /// <summary>
    /// Digs the targeted tile with strength 1 and adds whatever dig returns to money, playing the
    /// coin sound only for a positive amount.
    /// </summary>
    void click(GameObject inter)
    {
        landtype land = inter.GetComponent(typeof(landtype)) as landtype;
        int temp = land.dig(1f);
        money += temp;
        if(temp > 0)
          sound.PlayOneShot(getmoney, 1.0f);
    }

    /// <summary>
    /// Needs at least 50 money. The cost is 50 times buildpipe's return, so a return of 1 costs 50,
    /// while 0 costs nothing and plays no sound.
    /// </summary>
    void bp(GameObject inter)
    {
        landtype land = inter.GetComponent(typeof(landtype)) as landtype;
        if(money >= 50)
        {
            int temp = (50 * land.buildpipe());
            money -= temp;
           if(temp > 0)
              sound.PlayOneShot(placetile, 1.0f);
        }
    }

    /// <summary>
    /// Same pattern as bp, with a threshold and multiplier of 500.
    /// </summary>
    void bc(GameObject inter)
    {
        landtype land = inter.GetComponent(typeof(landtype)) as landtype;
        if (money >= 500)
        {
            int temp = (500 * land.buildcomp());
            money -= temp;
           if(temp > 0)
              sound.PlayOneShot(placetile, 1.0f);
        }
    }

    /// <summary>
    /// Calls change with strength 1 on the targeted tile; nothing is charged or earned.
    /// </summary>
    void click2(GameObject inter)
    {
        landtype land = inter.GetComponent(typeof(landtype)) as landtype;
        land.change(1f);
    }

    /// <summary>
    /// Digs four tiles with strength 5 around the drill's base: two below at x±0.5, y−2.5 and two
    /// to the sides at x±1.5, y−1.5. Dig's return is discarded, so drilling earns no money.
    /// </summary>
    void Drillaction()
    {
        landtype land = map.getat(stRound(transform.position.x - 0.5f), stRound(transform.position.y - 2.5f)).GetComponent(typeof(landtype)) as landtype;
        land.dig(5f);
        landtype land1 = map.getat(stRound(transform.position.x + 0.5f), stRound(transform.position.y - 2.5f)).GetComponent(typeof(landtype)) as landtype;
        land1.dig(5f);
        landtype land2 = map.getat(stRound(transform.position.x - 1.5f), stRound(transform.position.y - 1.5f)).GetComponent(typeof(landtype)) as landtype;
        land2.dig(5f);
        landtype land3 = map.getat(stRound(transform.position.x + 1.5f), stRound(transform.position.y - 1.5f)).GetComponent(typeof(landtype)) as landtype;
        land3.dig(5f);
    }

    /// <summary>
    /// Rounds half away from zero: 2.5 gives 3, −2.5 gives −3, and −0.4 gives 0.
    /// </summary>
    int stRound(float num)
    {
        return num<0 ? (int)(num-0.5) : (int)(num+0.5);
    }

    /// <summary>
    /// Splits the bearing into eight 45° sectors centred on the compass directions, with boundaries
    /// at odd multiples of π/8, and returns the adjacent tile in that direction. For example, 0.8
    /// falls in [0.39, 1.18) and picks the tile up and to the right.
    /// </summary>
    GameObject gettarget(int px, int py, float angle)
    {
        int[] pos = new int[2] {px, py};
        // This branch also covers the wrap-around at ±π, so pointing straight down selects the
        // tile below.
        if(angle < -2.7488937f || angle >= 2.7488937f)
        {
            pos[1] -= 1;
        }
        else if(angle >= -2.7488937f && angle < -1.9634955f)
        {
            pos[0] -= 1;
            pos[1] -= 1;
        }
        else if(angle >= -1.9634955f && angle < -1.1780972f)
        {
            pos[0] -= 1;
        }
        else if(angle >= -1.1780972f && angle < -0.3926991f)
        {
            pos[0] -= 1;
            pos[1] += 1;
        }
        else if(angle >= -0.3926991f && angle < 0.3926991f)
        {
            pos[1] += 1;
        }
        else if(angle >= 0.3926991f && angle < 1.1780972f)
        {
            pos[0] += 1;
            pos[1] += 1;
        }
        else if(angle >= 1.1780972f && angle < 1.9634955f)
        {
            pos[0] += 1;
        }
        else if(angle >= 1.9634955f && angle < 2.7488937f)
        {
            pos[0] += 1;
            pos[1] -= 1;
        }
        return map.getat(pos[0], pos[1]);
    }
}
