/*
 * Holds a tournament's id, title, color value, date range, track names, palettes and a prize
 * table.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System;

public class Tournament {
	public ObscuredInt id;
	public ObscuredString title;
	public ObscuredInt colorValue;
	public DateTime startDate;
	public DateTime endDate;
	public String[] tracks;
	public int[] palettes;
	public Hashtable prizes;
}
