/*
 * One line of battle text with Id, Lank, Speed and Value, filled by object initializers in
 * BattleSerif.
 */
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Shand;
using belririx;

// Serif (Text Data)
public class FullbokkoSerif
{

    public int Id;
    public int Lank;
    public string Serif;
    public int Speed;
    public float Value;

}
