/*
 * Key-driven test harness for the inspector. C ORs four tile side flags and shows the result in
 * binary and as four side booleans. X ORs a chess piece flag into a running total, Z logs whether
 * a chosen piece's bit is set, and V logs how many bits the total has.
 */
using System;
using UnityEngine;

public class TesteTilesID : MonoBehaviour
{
    [Header("Tiles")]
    public TileLocalID tile1;
    public TileLocalID tile2, tile3, tile4;
    public string result = "";
    public bool top, left, right, bottom;
    public int intResult;

    [Header("Pieces")]
    public ChessPiece addPiece;
    public ChessPiece checkPiece;
    public uint piecesTotal = 0;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.C))
        {
            Calc();
        }

        if (Input.GetKeyDown(KeyCode.X))
        {
            SumPieces();
        }

        if (Input.GetKeyDown(KeyCode.Z))
        {
            CheckPiece();
        }

        if (Input.GetKeyDown(KeyCode.V))
        {
            GetCount();
        }
    }
     
    void Calc()
    {
        int adj = (int)tile1 | (int) tile2 | (int) tile3 | (int) tile4;
        intResult = adj;
        string s = Convert.ToString(adj, 2);
        // The binary string is parsed as a decimal number only so it can be zero-padded: 5 becomes
        // "101", then 101, then "0101".
        int bin = int.Parse(s);
        result = bin.ToString("0000");
        top = (adj & (int)TileLocalID.top) > 0;
        left = (adj & (int)TileLocalID.left) > 0;
        bottom = (adj & (int)TileLocalID.bottom) > 0;
        right = (adj & (int)TileLocalID.right) > 0;
    }

    void SumPieces()
    {
        // Adding uses OR, so adding the same piece twice leaves the total unchanged.
        piecesTotal |= (uint)addPiece;
        result = Convert.ToString(piecesTotal, 2);
    }

    void CheckPiece()
    {
        bool hasPiece = (piecesTotal & (uint)checkPiece) != 0;
        Debug.Log("***Has this piece: " + hasPiece);
    }

    void GetCount()
    {
        Debug.Log("Pieces Total has " + Utils.BitCount(piecesTotal) + " ones.");
    }
}
