/*
 * Gives the forced-upgrade prompt a fixed URL, and passes its title, body and button text through
 * the string table, so each base string serves as a translation key.
 */
using UnityEngine;
using MelriLor.FenbeLio.AppIntegration;

public class LocalisedForcedUpgradeHandler : ForceUpgradeHandler
{
    public override string URL
    {
        get
        {
            return "http://link.example/play/FL";
        }
    }

    public override string Body
    {
        get
        {
            // The table lookup runs on every property read, so the text follows the current string
            // table.
            Data.StringTableData data = Data.Database.Instance.GetData<Data.StringTableData>();
            return data.Translate(base.Body);
        }
    }

    public override string Title
    {
        get
        {
            Data.StringTableData data = Data.Database.Instance.GetData<Data.StringTableData>();
            return data.Translate(base.Title);
        }
    }

    public override string Button
    {
        get
        {
            Data.StringTableData data = Data.Database.Instance.GetData<Data.StringTableData>();
            return data.Translate(base.Button);
        }
    }
}
