/*
 * Stores one tile's state in the char Data and turns it into visuals and behaviour. setdata
 * decodes it as follows: bit 0x1 turns the collider on, bit 0x2 picks the diag child over the full
 * one, bits 0xC set the diag rotation, and the high nibble sets sprite, armor and worth. dig and
 * change wear down health and roth by dmg/armor and rewrite Data through setdata once either falls
 * below zero. Update refills both after 3 seconds without damage. buildpipe and buildcomp turn a
 * non-solid tile into type 0xD0 or 0xE0; such tiles check their four neighbours through map.getat
 * every frame, and the 0xC mark passes from tile to tile along them.
 */
using UnityEngine;
using UnityEngine.UI;
public class landtype : MonoBehaviour
{
    private GameObject diag;
    private GameObject full;
    private Collider2D coll;
    private SpriteRenderer sprite;
    public char Data;
    /// <summary>
    /// Dig health, from 1 downward; setdata resets it, and so does Update after 3 s without a dig
    /// hit.
    /// </summary>
    private float health;
    /// <summary>
    /// Counterpart of health for change; timr is its refill timer.
    /// </summary>
    private float roth;
    private float armor;
    /// <summary>
    /// Seconds since the last dig hit while health is below 1; dig sets it back to 0.
    /// </summary>
    private float tim;
    private float timr;
    private progress pbar;
    private progress pbarr;
    private int worth;
    /// <summary>
    /// Sheet loaded from Resources "full" or "diag" according to bit 0x2; the indices used go up to
    /// 17.
    /// </summary>
    private Sprite[] spritearray;
    private AudioSource sound;
    public mapdraw map;
    // Start is called before the first frame update
    void Start()
    {
        
    }
    /// <summary>
    /// Rebuilds sprite, collider and rotation from datain. Because it also looks up pbar, pbarr and
    /// sound, it must run before Update or dig use them. placetile calls it straight after cloning,
    /// and dig, buildpipe, buildcomp and change call it again after rewriting Data.
    /// </summary>
    public void setdata(char datain){
        sound = transform.gameObject.GetComponent(typeof(AudioSource)) as AudioSource;
        pbar = transform.Find("pbar").gameObject.GetComponent(typeof(progress)) as progress;
        pbarr = transform.Find("pbarr").gameObject.GetComponent(typeof(progress)) as progress;
        tim = 0;
        timr = 0;
        Data = datain;
        full = transform.Find("full").gameObject;
        diag = transform.Find("diag").gameObject;
        worth = 0;
	    transform.gameObject.SetActive(true);

        // The tile at rounded position (-1, 1) becomes 0xF0 on every call, whatever datain holds.
        if(stRound(transform.position.x) == -1 && stRound(transform.position.y) == 1){
            Data = '\xF0';
        }
        if((Data&'\x2') == 2){
            full.SetActive(false);
            diag.SetActive(true);
            coll = diag.GetComponent(typeof(Collider2D)) as Collider2D;
            sprite = diag.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
            // Sprite 0 is a placeholder until the type chain below picks the final sprite.
            spritearray = Resources.LoadAll<Sprite> ("diag");
            sprite.sprite = spritearray[0];
        }
        else{
            full.SetActive(true);
            diag.SetActive(false);
            coll = full.GetComponent(typeof(Collider2D)) as Collider2D;
            sprite = full.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
            spritearray = Resources.LoadAll<Sprite> ("full");
            sprite.sprite = spritearray[0];
        }
        // Bit 0x1 decides both the collider here and whether dig has any effect.
        if((Data&'\x1') == 1){
            coll.enabled = true;
        }
        else{
            coll.enabled = false;
        }

        // Pipes (type 0xD0) skip this rotation because the 0xD0 branch turns the full child
        // instead.
        if(((Data & '\xC') == 0) && ((Data & '\xF0') != '\xD0')){
            // The angle is set, not added, so calling setdata again on the same tile gives the angle
            // its rotation bits hold.
            diag.transform.eulerAngles = new Vector3(0, 0, 0);
        }
        else if(((Data & '\xC') == '\x4') && ((Data & '\xF0') != '\xD0')){
            diag.transform.eulerAngles = new Vector3(0, 0, 90);
        }
        else if(((Data & '\xC') == '\x8') && ((Data & '\xF0') != '\xD0')){
            diag.transform.eulerAngles = new Vector3(0, 0, 180);
        }
        else if(((Data & '\xC') == '\xC') && ((Data & '\xF0') != '\xD0')){
            diag.transform.eulerAngles = new Vector3(0, 0, 270);
        }
        // Types 0x10 to 0xC0 use sprite index type/16 - 1. E.g. 0x50 gives spritearray[4], armor
        // 40 and worth 200. Higher armor means more hits to dig or change the tile.
        if((Data&'\xF0') == '\x10')
        {
            sprite.sprite = spritearray[0];
            armor = 80.0f;
            worth = 0;
        }
        else if((Data&'\xF0') == '\x20')
        {
            sprite.sprite = spritearray[1];
            armor = 60.0f;
            worth = 10;
        }
        else if((Data&'\xF0') == '\x30')
        {
            sprite.sprite = spritearray[2];
            armor = 40.0f;
            worth = 50;
        }
        else if((Data&'\xF0') == '\x40')
        {
            sprite.sprite = spritearray[3];
            armor = 60.0f;
            worth = 100;
        }
        else if((Data&'\xF0') == '\x50')
        {
            sprite.sprite = spritearray[4];
            armor = 40.0f;
            worth = 200;
        }
        else if((Data&'\xF0') == '\x60')
        {
            sprite.sprite = spritearray[5];
            armor = 100.0f;
            worth = 400;
        }
        else if((Data&'\xF0') == '\x70')
        {
            sprite.sprite = spritearray[6];
            armor = 20.0f;
            worth = 600;
        }
        else if((Data&'\xF0') == '\x80')
        {
            sprite.sprite = spritearray[7];
            armor = 75.0f;
            worth = 1500;
        }
        else if((Data&'\xF0') == '\x90')
        {
            sprite.sprite = spritearray[8];
            armor = 10.0f;
            worth = 4000;
        }
        else if((Data&'\xF0') == '\xA0')
        {
            sprite.sprite = spritearray[9];
            armor = 1.0f;
            worth = 8000;
        }
        else if((Data&'\xF0') == '\xB0')
        {
            sprite.sprite = spritearray[10];
            armor = 200.0f;
            worth = 50000;
        }
        else if((Data&'\xF0') == '\xC0')
        {
            sprite.sprite = spritearray[11];
            armor = 1000.0f;
            worth = 0;
        }
        else if((Data&'\xF0') == '\xD0')
        {
            // countp can OR 0xC into Data, so this branch may change Data as well as the sprite.
            int[] calculation = countp(stRound(transform.position.x), stRound(transform.position.y));
            sprite.sprite = spritearray[calculation[0]];
            full.transform.eulerAngles = new Vector3(0, 0, 90*calculation[1]);
            armor = 1.0f;
        }
        else if((Data&'\xF0') == '\xF0')
        {
            // Types 0xF0 and 0xE0 share sprite 17, and their worth stays at the 0 set earlier in
            // this method.
            sprite.sprite = spritearray[17];
            armor = 1.0f;
        }
        else if((Data&'\xF0') == '\xE0')
        {
            sprite.sprite = spritearray[17];
            armor = 1.0f;
        }
        else{
            // With a high nibble of 0 no sprite is shown, and armor keeps whatever value it held
            // before.
            worth = 0;
            sprite.sprite = null;
        }
        health = 1.0f;
        roth = 1.0f;
    }
    /// <summary>
    /// Only tiles with bit 0x1 take damage; each hit takes dmg/armor off health and restarts the 3
    /// s refill timer. E.g. with armor 40 and dmg 10, health goes 1, 0.75, 0.5, 0.25, 0, -0.25, so
    /// the fifth hit clears the tile. Returns the tile's worth when it is cleared, otherwise 0.
    /// </summary>
    public int dig(float dmg){
        if((Data&'\x1') != 0){
            health -= dmg/armor;
            tim = 0;
        if(health < 0){
            Data = '\0';
            // worth is copied first because setdata sets it back to 0.
            int temp = worth;
            setdata('\0');
            sound.Play();
            return temp;
        }
        }
        return 0;
    }
    /// <summary>
    /// Returns 1 and makes a pipe only on a tile without bit 0x1 that is not already a pipe and
    /// whose top three bits are not 0xE0 (types 0xE0 and 0xF0); otherwise returns 0 and changes
    /// nothing.
    /// </summary>
    public int buildpipe(){
        if(((Data&'\x1') == 0) && ((Data&'\xF0') != '\xD0') && ((Data & '\xE0') != '\xE0')){
            Data = '\xD0';
            setdata('\xD0');
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// Same checks as buildpipe, but writes type 0xE0.
    /// </summary>
    public int buildcomp(){
        if(((Data&'\x1') == 0) && ((Data&'\xF0') != '\xD0') && ((Data & '\xE0') != '\xE0')){
            Data = '\xE0';
            setdata('\xE0');
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// Neighbours are read through map.getat, which returns null when the position lies outside the
    /// loaded chunks; such a neighbour counts as neither pipe nor connector.
    /// </summary>
    private int[] countp(int x, int y){
        // calc[0] is the sprite index in the full sheet and calc[1] the number of quarter turns
        // the caller multiplies by 90.
        int[] calc = new int[2];
        bool u = false;
        bool d = false;
        bool l = false;
        bool r = false;
        // any becomes true when a linked neighbour is 0xEC or 0xDC in its top six bits, or is of
        // type 0xF0. This tile then takes 0xC too, so the mark spreads outward from a 0xF0 tile
        // one tile at a time.
        bool any = false;
        landtype temp = map.getat(x - 1, y)?.GetComponent(typeof(landtype)) as landtype;
        // A neighbour links if it is a pipe (0xD0) or its top three bits are 0xE0, which covers
        // types 0xE0 and 0xF0.
        if(temp != null && ((temp.getdata()&'\xF0') == '\xD0' || (temp.getdata() & '\xE0') == '\xE0')){
            l = true;
            if((temp.getdata()&'\xFC') == '\xEC' || (temp.getdata()&'\xF0') == '\xF0' || (temp.getdata() & '\xFC') == '\xDC'){
                any = true;
            }
        }
        temp = map.getat(x + 1, y)?.GetComponent(typeof(landtype)) as landtype;
        if(temp != null && ((temp.getdata()&'\xF0') == '\xD0' || (temp.getdata() & '\xE0') == '\xE0')){
            r = true;
            if((temp.getdata()&'\xFC') == '\xEC' || (temp.getdata()&'\xF0') == '\xF0' || (temp.getdata() & '\xFC') == '\xDC'){
                any = true;
            }
        }
        // u comes from y - 1 and d from y + 1.
        temp = map.getat(x, y - 1)?.GetComponent(typeof(landtype)) as landtype;
        if(temp != null && ((temp.getdata()&'\xF0') == '\xD0' || (temp.getdata() & '\xE0') == '\xE0')){
            u = true;
            if((temp.getdata()&'\xFC') == '\xEC' || (temp.getdata()&'\xF0') == '\xF0' || (temp.getdata() & '\xFC') == '\xDC'){
                any = true;
            }
        }
        temp = map.getat(x, y + 1)?.GetComponent(typeof(landtype)) as landtype;
        if(temp != null && ((temp.getdata()&'\xF0') == '\xD0' || (temp.getdata() & '\xE0') == '\xE0')){
            d = true;
            if((temp.getdata()&'\xFC') == '\xEC' || (temp.getdata()&'\xF0') == '\xF0' || (temp.getdata() & '\xFC') == '\xDC'){
                any = true;
            }
        }
        if(any){
            Data |= '\xC';
        }
        // All sixteen link patterns are covered. None or all four links give 13; a single link
        // gives 16; a straight pair gives 12; a corner gives 14; three links give 15. E.g. only r
        // gives 16 with 0 turns, only l gives 16 with 2 turns (180°).
        if((!u && !d) && (!r && !l)){
            calc[0] = 13;
            calc[1] = 0;
        }
        else if((u && d) && (r && l)){
            calc[0] = 13;
            calc[1] = 0;
        }
        else if((u && !d) && (!r && !l)){
            calc[0] = 16;
            calc[1] = 3;
        }
        else if((!u && d) && (!r && !l)){
            calc[0] = 16;
            calc[1] = 1;
        }
        else if((!u && !d) && (!r && l)){
            calc[0] = 16;
            calc[1] = 2;
        }
        else if((!u && !d) && (r && !l)){
            calc[0] = 16;
            calc[1] = 0;
        }
        else if((u && d) && (!r && !l)){
            calc[0] = 12;
            calc[1] = 0;
        }
        else if((!u && !d) && (r && l)){
            calc[0] = 12;
            calc[1] = 1;
        }
        else if((u && !d) && (r && !l)){
            calc[0] = 14;
            calc[1] = 3;
        }
        else if((!u && d) && (r && !l)){
            calc[0] = 14;
            calc[1] = 0;
        }
        else if((!u && d) && (!r && l)){
            calc[0] = 14;
            calc[1] = 1;
        }
        else if((u && !d) && (!r && l)){
            calc[0] = 14;
            calc[1] = 2;
        }
        else if((!u && d) && (r && l)){
            calc[0] = 15;
            calc[1] = 1;
        }
        else if((u && !d) && (r && l)){
            calc[0] = 15;
            calc[1] = 3;
        }
        else if((u && d) && (r && !l)){
            calc[0] = 15;
            calc[1] = 0;
        }
        else if((u && d) && (!r && l)){
            calc[0] = 15;
            calc[1] = 2;
        }
        return calc;
    }
    /// <summary>
    /// Passes the 0xC mark on to type-0xE0 tiles using countp's any test without picking a sprite.
    /// refresh calls it only while (Data &amp; 0xFC) is 0xE0, so the calls stop once the mark is
    /// set.
    /// </summary>
    private void chpow(int x, int y){
        bool any = false;
        landtype temp = map.getat(x - 1, y)?.GetComponent(typeof(landtype)) as landtype;
        if(temp != null && ((temp.getdata()&'\xFC') == '\xEC' || (temp.getdata()&'\xF0') == '\xF0' || (temp.getdata() & '\xFC') == '\xDC')){
            any = true;
        }
        temp = map.getat(x + 1, y)?.GetComponent(typeof(landtype)) as landtype;
        if(temp != null && ((temp.getdata()&'\xFC') == '\xEC' || (temp.getdata()&'\xF0') == '\xF0' || (temp.getdata() & '\xFC') == '\xDC')){
            any = true;
        }
        temp = map.getat(x, y - 1)?.GetComponent(typeof(landtype)) as landtype;
        if(temp != null && ((temp.getdata()&'\xFC') == '\xEC' || (temp.getdata()&'\xF0') == '\xF0' || (temp.getdata() & '\xFC') == '\xDC')){
            any = true;
        }
        temp = map.getat(x, y + 1)?.GetComponent(typeof(landtype)) as landtype;
        if(temp != null && ((temp.getdata()&'\xFC') == '\xEC' || (temp.getdata()&'\xF0') == '\xF0' || (temp.getdata() & '\xFC') == '\xDC')){
            any = true;
        }
        if(any){
            Data |= '\xC';
        }
    }
    /// <summary>
    /// Only typed tiles (nonzero high nibble) respond. When roth falls below 0, the bits under 0xE
    /// step through a cycle while the type and bit 0x1 stay. Any state without 0x2 goes to 0x2
    /// (diag, 0°), then 0x6 (90°), 0xA (180°), 0xE (270°) and back to 0 (full). setdata then
    /// redraws the tile and resets roth to 1.
    /// </summary>
    public void change(float dmg){
        if((Data&'\xF0') != 0){
            roth -= dmg/armor;
            timr = 0;
            if(roth < 0){
                if((Data & '\x2') == 0){
                    Data = (char)((Data & '\xF1') | '\x2');
                }
                else if((Data & '\xE') == '\x2'){
                    Data = (char)((Data & '\xF1') | '\x6');
                }
                else if((Data & '\xE') == '\x6'){
                    Data = (char)((Data & '\xF1') | '\xA');
                }
                else if((Data & '\xE') == '\xA'){
                    Data = (char)((Data & '\xF1') | '\xE');
                }
                else if((Data & '\xE') == '\xE'){
                    Data = (char)((Data & '\xF1') | '\x0');
                }
                setdata(Data);
            }
        }
    }
    /// <summary>
    /// Runs every frame from Update so pipe sprites and marks follow changes in neighbouring tiles.
    /// </summary>
    private void refresh(){
        if((Data&'\xF0') == '\xD0')
        {
            int[] calculation = countp(stRound(transform.position.x), stRound(transform.position.y));
            sprite.sprite = spritearray[calculation[0]];
            full.transform.eulerAngles = new Vector3(0, 0, 90*calculation[1]);
        }
        if((Data&'\xFC') == '\xE0')
        {
            chpow(stRound(transform.position.x), stRound(transform.position.y));
        }
    }
    public char getdata(){
        return Data;
    }
    // Update is called once per frame
    void Update()
    {
        // The bar shows the fraction lost, e.g. 0.25 after one hit at dmg/armor 0.25.
        if(health < 1){
            tim += Time.deltaTime;
            pbar.show(1 - health);
        }
        // tim only passes 3 s when no dig hit has reset it, and then health goes back to full.
        if(tim > 3f){
            pbar.stop();
            tim = 0;
            health = 1f;
        }
        // The exact comparison holds because health reaches 1 only through the assignments of
        // exactly 1f.
        if(health == 1f){
            pbar.stop();
        }
        if(roth < 1){
            timr += Time.deltaTime;
            pbarr.show(1 - roth);
        }
        if(timr > 3f){
            pbarr.stop();
            timr = 0;
            roth = 1f;
        }
        if(roth == 1f){
            pbarr.stop();
        }
        refresh();
    }
    /// <summary>
    /// Rounds half away from zero to get the integer tile position, e.g. 2.5 gives 3, -0.6 gives
    /// -1, -0.4 gives 0.
    /// </summary>
    private int stRound(float num)
    {
        if (num < 0)
            return (int)(num - 0.5);
        else
            return (int)(num + 0.5);
    }
}
