/*
 * Keeps a square of 16×16 tile chunks loaded around the player's chunk as GameObjects cloned from
 * the ground child. init fills every slot, reading each chunk from blocks.map via its index in
 * map.map and asking gen.generate for any chunk not listed. When the player's chunk coordinate
 * changes, Update takes the column or row farthest behind and writes its tile data back into
 * blocks.map. It then redraws those slots on the far side. getat turns a world tile position into
 * the loaded tile object for landtype's neighbour checks.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
public class mapdraw : MonoBehaviour
{
    /// <summary>
    /// Indexed [slot, column, row]; row 0 is the top row of the chunk.
    /// </summary>
    private GameObject[,,] drawable;
    private int blocksize = 16;
    /// <summary>
    /// The square is bldist*2 chunks per side, so 4×4 = 16 slots.
    /// </summary>
    private int bldist = 2;
    /// <summary>
    /// Chunk coordinates currently held by each slot, [slot, 0] for x and [slot, 1] for y.
    /// </summary>
    private int[,] positions;
    public plmove player;
    private StreamReader srm;
    private StreamReader srb;
    private string pathmap;
    private string pathblocks;
    public GameObject ground;
    public generator gen;
    private int cx;
    private int cy;
    // Start is called before the first frame update
    void Start()
    {
    }
    public void init(){
        ground = transform.Find("ground").gameObject;
        pathblocks = Application.dataPath + "/blocks.map";
        pathmap = Application.dataPath + "/map.map";
        drawable = new GameObject[bldist*bldist*4,blocksize,blocksize];
        positions = new int[bldist*bldist*4, 2];
        cx = player.x / blocksize;
        cy = player.y / blocksize;
        int count = 0;
        // Loads chunks cx-2 to cx+1 and cy-2 to cy+1; e.g. with cx = cy = 0 that is x and y from
        // -2 to 1.
        for (int i = -bldist; i < bldist; i++)
		{
			for (int j = -bldist; j < bldist; j++)
			{
                positions[count, 0] = cx + j;
                positions[count, 1] = cy + i;
				drawblock(cx + j, cy + i, count);

				count++;
			}
		}
    }
    /// <summary>
    /// Fills slot block with chunk (x, y), generating the chunk first when map.map has no entry for
    /// it.
    /// </summary>
    private void drawblock(int x, int y, int block){
        string todr = (findline(x, y));
        if(String.IsNullOrEmpty(todr)){
            todr = gen.generate(x, y);
        }
        srb = new StreamReader(pathblocks);
        char[] blok = new char[blocksize*blocksize];
        int index = 0;
        // Reads chunks from the start of the file up to line todr, 256 characters each; blok keeps
        // the last one read. E.g. todr "3" reads four chunks.
        for(index = 0; index <= int.Parse(todr); index++){
            int cont = 0;
            while(cont < (blocksize*blocksize)){
                cont += srb.Read(blok, cont, (blocksize*blocksize)-cont);
                if(cont != (blocksize*blocksize)){
                    blok[cont] = '\x0D';
                    blok[cont + 1] = '\x0A';
                    srb.Read();
                    srb.Read();
                    cont += 2;
                }
            }
            // Skips the line ending written after each chunk line, LF or CR LF.
            srb.ReadLine();
        }
		index = 0;
        for (int i = 0; i < blocksize; i++)
		{
			for (int j = 0; j < blocksize; j++)
			{
				// World x is x*16 + j and world y is (y+1)*16 - i, so chunk (0, -1) spans y 0 down
				// to -15. Characters are taken row by row in generator order, which makes a tile's
				// depth equal to minus its world y.
				drawable[block, j, i] = placetile(x * blocksize + j,  (y+1)*blocksize - i, blok[index]);
				index++;
			}
		}
        srb.Close();
    }
    /// <summary>
    /// Saves chunk (x, y) in the same row order drawblock reads, destroys its tiles and returns the
    /// freed slot, or -1 when no slot holds that chunk.
    /// </summary>
    private int delblock(int x, int y){
        int todel = -1;
        string datasave = "";
        for(int j = 0; j < bldist*bldist*4; j++){
            if(positions[j,0] == x && positions[j,1] == y){
                todel = j;
                break;
            }
        }
        if(todel == -1){
            Debug.Log("whaaaaaat?");
            return -1;
        }
        for (int i = 0; i < blocksize; i++)
		{
			for (int j = 0; j < blocksize; j++)
			{
				landtype temp = drawable[todel, j, i].GetComponent(typeof(landtype)) as landtype;

				datasave += temp.getdata();
				Destroy(drawable[todel, j, i]);
			}
		}
        saveblock(datasave, x, y);
        return todel;
    }
    /// <summary>
    /// Replaces the chunk's line in blocks.map and rewrites the whole file; the chunk must already
    /// have a map.map entry.
    /// </summary>
    private void saveblock(string block, int x, int y){
        int line = int.Parse(findline(x, y));
        string[] temp = File.ReadAllLines(pathblocks);
        temp[line] = block;
        File.WriteAllLines(pathblocks, temp);
    }
    /// <summary>
    /// Scans map.map for chunk (x, y) and returns its P value as a string, or "" when no line
    /// matches.
    /// </summary>
    private string findline(int x, int y){
        srm = new StreamReader(pathmap);
        string temp = "";
        string ret = "";
        while (srm.Peek() >= 0)
        {
            temp = srm.ReadLine();
            // E.g. "X-1Y-2P2" gives gx "-1", gy "-2" and ret "2".
            string gx = temp.Substring(0, temp.IndexOf("Y"));
            gx = gx.Substring(1);
            string gy = temp.Substring(temp.IndexOf("Y"));
            gy = gy.Substring(1, gy.IndexOf("P") - 1);
            ret = temp.Substring(temp.IndexOf("P") + 1);
            if(x == int.Parse(gx) && y == int.Parse(gy)){
                break;
            }
            ret = "";
        }
        srm.Close();
        return ret;
    }
    /// <summary>
    /// Finds every slot in the smallest x column. The scan resets past whenever a smaller x turns
    /// up and appends to it when an equal x turns up.
    /// </summary>
    private void removeleft(){
        int edgex = positions[0,0];
        int[] past = new int[bldist*2];
        int howm = 1;
        past[0] = 0;
        for(int i = 1; i < bldist*bldist*4; i++){
            if(edgex == positions[i,0]){
                past[howm] = i;
                howm++;
            }
            if(edgex > positions[i,0]){
                edgex = positions[i,0];
                past[0] = i;
                howm = 1;
            }
        }
        for(int i = 0; i < bldist*2; i++){
            int newzone = delblock(positions[past[i],0], positions[past[i],1]);
            // Each freed slot moves 4 chunks right. E.g. columns -2 to 1 become -1 to 2 when the
            // player enters chunk 1.
            positions[newzone, 0] += bldist*2;
            drawblock(positions[newzone, 0], positions[newzone, 1], newzone);
        }
    }
    /// <summary>
    /// Mirror of removeleft: the largest x column moves 4 chunks left.
    /// </summary>
    private void removeright(){
        int edgex = positions[0,0];
        int[] past = new int[bldist*2];
        int howm = 1;
        past[0] = 0;
        for(int i = 1; i < bldist*bldist*4; i++){
            if(edgex == positions[i,0]){
                past[howm] = i;
                howm++;
            }
            if(edgex < positions[i,0]){
                edgex = positions[i,0];
                past[0] = i;
                howm = 1;
            }
        }
        for(int i = 0; i < bldist*2; i++){
            int newzone = delblock(positions[past[i],0], positions[past[i],1]);
            positions[newzone, 0] -= bldist*2;
            drawblock(positions[newzone, 0], positions[newzone, 1], newzone);
        }
    }
    /// <summary>
    /// As removeleft but on y: the smallest y row moves 4 chunks toward larger y.
    /// </summary>
    private void removeup(){
        int edgey = positions[0,1];
        int[] past = new int[bldist*2];
        int howm = 1;
        past[0] = 0;
        for(int i = 1; i < bldist*bldist*4; i++){
            if(edgey == positions[i,1]){
                past[howm] = i;
                howm++;
            }
            if(edgey > positions[i,1]){
                edgey = positions[i,1];
                past[0] = i;
                howm = 1;
            }
        }
        for(int i = 0; i < bldist*2; i++){
            int newzone = delblock(positions[past[i],0], positions[past[i],1]);
            positions[newzone, 1] += bldist*2;
            drawblock(positions[newzone, 0], positions[newzone, 1], newzone);
        }
    }
    /// <summary>
    /// The largest y row moves 4 chunks toward smaller y.
    /// </summary>
    private void removedown(){
        int edgey = positions[0,1];
        int[] past = new int[bldist*2];
        int howm = 1;
        past[0] = 0;
        for(int i = 1; i < bldist*bldist*4; i++){
            if(edgey == positions[i,1]){
                past[howm] = i;
                howm++;
            }
            if(edgey < positions[i,1]){
                edgey = positions[i,1];
                past[0] = i;
                howm = 1;
            }
        }
        for(int i = 0; i < bldist*2; i++){
            int newzone = delblock(positions[past[i],0], positions[past[i],1]);
            positions[newzone, 1] -= bldist*2;
            drawblock(positions[newzone, 0], positions[newzone, 1], newzone);
        }
    }
    // Update is called once per frame
    void Update()
    {
        // At most one column and one row are replaced per frame, and cx and cy are then set to the
        // player's current chunk.
        if(cx < player.x / blocksize){
            removeleft();
            cx = player.x / blocksize;
        }
        if(cy < player.y / blocksize){
            removeup();
            cy = player.y / blocksize;
        }
        if(cx > player.x / blocksize){
            removeright();
            cx = player.x / blocksize;
        }
        if(cy > player.y / blocksize){
            removedown();
            cy = player.y / blocksize;
        }
    }
    /// <summary>
    /// Each tile is a clone of ground, positioned first so that setdata sees its final coordinates.
    /// </summary>
    private GameObject placetile(int x, int y, char blt)
	{
		GameObject clone = Instantiate(ground);
		clone.transform.position = new Vector3(x, y, 0);
		(clone.GetComponent(typeof(landtype)) as landtype).setdata(blt);
        return (clone);
	}
    /// <summary>
    /// Splits a world position into chunk and in-chunk offsets, using y - 1 to match drawblock's
    /// rows. E.g. (3, 0): a = 3, b = 15, chunk (0, -1), row 15 - 15 = 0. Returns null when that
    /// chunk is not loaded.
    /// </summary>
    public GameObject getat(int x, int y){
        int a = x % blocksize;
		if(a < 0){
			a = blocksize + a;
		}
		int b = (y - 1) % blocksize;
		if(b < 0){
			b = blocksize + b;
		}
        int c = (x - a) / blocksize;
		int d = (y - 1 - b) / blocksize;
		for(int i = 0; i < bldist*bldist*4; i++){
			if(positions[i,0] == c && positions[i,1] == d){
                return drawable[i,a,15-b];
			}
		}
        return null;
    }
}
