/*
 * Generates random 16×16 tile chunks and appends them to two text files under
 * Application.dataPath. Each chunk's 256 tile characters go on one line of blocks.map, and a
 * matching "X{x}Y{y}P{n}" line goes into map.map, where n is that chunk's line index. Start
 * empties both files, writes the four chunks around the origin and then calls md.init, which reads
 * them back. mapdraw also calls generate for any chunk its lookup does not find.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
public class generator : MonoBehaviour
{
    private int blocksize = 16;
    private string pathmap;
    private string pathblocks;
    public Transform Player;
    private StreamWriter swm;
    private StreamWriter swb;
    /// <summary>
    /// Next free line index in blocks.map; it starts at 0 because Start empties the files, so each
    /// P value written matches its chunk's line number.
    /// </summary>
    private int blc;
    public mapdraw md;
    // Start is called before the first frame update
    void Start()
    {
        blc = 0;
        pathblocks = Application.dataPath + "/blocks.map";
        pathmap = Application.dataPath + "/map.map";
        // Emptying both files first keeps line indices in step with blc, which restarts at 0.
        File.WriteAllText(pathmap, "");
        File.WriteAllText(pathblocks, "");
        generate(-1, -1);
        generate(0, -1);
        generate(-1, -2);
        generate(0, -2);
        // md.init must come after these writes, because it looks up the four chunks in the files
        // written above.
        md.init();

    }
    public string generate(int x, int y)
    {
        // Both writers append and are closed before returning, so a reader opened right afterwards
        // sees the new lines.
        swm = new StreamWriter(pathmap, true);
        swb = new StreamWriter(pathblocks, true);
        swb.WriteLine(block(y));
        swm.WriteLine("X" + x + "Y" + y + "P" + blc++);
        swm.Close();
        swb.Close();
        // Returns the index of the line just written as a string, e.g. "0" for the first chunk, in
        // the same form as the P field that mapdraw parses.
        return ((blc-1).ToString());
    }
    private string block(int depth)
    {
        string output = "";
        for(int i = blocksize; i >0; i--){
        // Row depth is -depth*16 - i: for chunk y = -1 the rows run from depth 0 to 15, for y = -2
        // from 16 to 31, and for y = 0 every row is negative and so empty.
        output += line(-depth * blocksize - i);
        }
        return output;
    }
    private string line(int depth)
    {
        string output = "";
        for (int i = 0; i < blocksize; i++)
        {
            output += newland(depth).ToString();
        }
        return output;
    }
    private char newland(int depth)
    {
        char returner = '\0';
        int divide = 100;
        if (depth > 0)
        {
            if(UnityEngine.Random.Range(0f, 1f) > 0.025f){
                returner = '\x11';
                // cal is depth/100, split into the whole parts bot and top and the fraction tar.
                // dif is 0.15 when tar is 0.5 and drops to 0.05 when tar is 0. E.g. depth 120
                // gives tar 0.2, err 0.3 and dif 0.09; when that roll passes, top (2) is taken
                // with chance 0.2, otherwise bot (1).
                float cal = (float)depth / divide;
                int bot = (int)cal;
                int top = (int)cal + 1;
                float tar = cal - bot;
                float err = Mathf.Abs(tar - 0.5f);
                float dif = 0.15f - err / 5.0f;
                if(UnityEngine.Random.Range(0f, 1f) < dif)
                {
                    if(UnityEngine.Random.Range(0f, 1f) < tar)
                    {
                        returner = inttobin(top);
                    }
                    else
                    {
                        returner = inttobin(bot);
                    }
                    // Bit 0x1 is set again because inttobin's result replaces the 0x11 start value
                    // and lacks it.
                    returner |= '\x1';
                }
                // Each of 0x0, 0x4, 0x8 and 0xC gets a quarter of the rolls; landtype reads these
                // bits as the diagonal part's rotation.
                float tempval = UnityEngine.Random.Range(0f, 1f);
                if(tempval < 0.25f)
                {
                    returner |= '\x0';
                }
                else if(tempval >= 0.25f && tempval < 0.5f)
                {
                    returner |= '\x4';
                }
                else if(tempval >= 0.5f && tempval < 0.75f)
                {
                    returner |= '\x8';
                }
                else if(tempval >= 0.75f)
                {
                    returner |= '\xC';
                }
                // One solid tile in five gets 0x2, which landtype draws with its diag child.
                if(UnityEngine.Random.Range(0f, 1f) < 0.2f)
                {
                    returner |= '\x2';
                }
            }
            else
            {
                returner |= '\x0';

            }
        }
        if(depth == 0)
        {
            returner = '\x11';
        }
        if(depth < 0)
        {
            returner = '\0';
        }
        return (returner);
    }
    /// <summary>
    /// Maps 0 to 9 onto 0x20 through 0xB0 in steps of 0x10; any other input also gives 0xB0.
    /// </summary>
    private char inttobin(int input)
    {
        if(input == 0)
        {
            return '\x20';
        }
        else if(input == 1)
        {
            return '\x30';
        }
        else if(input == 2)
        {
            return '\x40';
        }
        else if(input == 3)
        {
            return '\x50';
        }
        else if(input == 4)
        {
            return '\x60';
        }
        else if(input == 5)
        {
            return '\x70';
        }
        else if(input == 6)
        {
            return '\x80';
        }
        else if(input == 7)
        {
            return '\x90';
        }
        else if(input == 8)
        {
            return '\xA0';
        }
        else if(input == 9)
        {
            return '\xB0';
        }
        else
        {
            return '\xB0';
        }
    }
    private int stRound(float num)
    {
        if (num < 0)
            return (int)(num - 0.5);
        else
            return (int)(num + 0.5);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
