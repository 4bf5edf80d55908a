/*
 * A plain data record describing one spelling item, with public fields only.
 */
using System;
using LitJson;

public class SpellInfo {
    public string ID;
    public int Type;
    public string Letter;
    public string[] Letters;
    public int Level;
    public string Pic;
    public string Word;
    public string ModelName;
	public string ModelSpell;
}
