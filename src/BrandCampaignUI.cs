/*
 * Pairs a language name with a text asset; the campaign manager picks the matching entry from this
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;


[Serializable]
public class BrandCampaignStringTable
{
    public string language;
    public TextAsset string_table;
}

public class BrandCampaignStringTables : MonoBehaviour
{
    public List<BrandCampaignStringTable> string_tables;
}
