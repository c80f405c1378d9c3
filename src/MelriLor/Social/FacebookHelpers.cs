/*
 * Reads values out of Facebook responses already parsed into nested dictionaries and lists.
 * ParsePermissions checks the permissions payload's shape, then splits its entries into granted
 * and declined names; GetMemberFromSubTree follows a key path through nested dictionaries and
 * returns whatever sits at the end.
 */
using System.Collections;
using System.Collections.Generic;

namespace MelriLor.Social
{
	public static class FacebookHelpers
	{
		public static bool ParsePermissions(IDictionary<string, object> permissionsSubTree, ref List<string> permissionsGranted, ref List<string> permissionsDeclined)
		{
			object dataObj;
			// Returns false and leaves both lists untouched unless data is a non-empty list whose
			// first entry has permission and status keys; later entries are not checked here.
			if (permissionsSubTree != null && permissionsSubTree.TryGetValue("data", out dataObj) && dataObj is IList<object>)
			{
				IList<object> dataList = dataObj as IList<object>;
				if (dataList.Count == 0)
				{
					return false;
				}
				IDictionary<string, object> firstEntryDict = dataList[0] as IDictionary<string, object>;
				if (firstEntryDict != null && firstEntryDict.ContainsKey("permission") && firstEntryDict.ContainsKey("status"))
				{
					return ParsePermissionsInternal(dataList, ref permissionsGranted, ref permissionsDeclined);
				}
				
				return false;
			}
			
			return false;
		}
		
		private static bool ParsePermissionsInternal(IList<object> dataList, ref List<string> permissionsGranted, ref List<string> permissionsDeclined)
		{
			// Both ref lists are replaced with new ones, so any names the caller had in them are
			// dropped.
			permissionsGranted = new List<string>();
			permissionsDeclined = new List<string>();
			for (int i = 0; i < dataList.Count; i++)
			{
				IDictionary<string, object> permissionData = dataList[i] as IDictionary<string, object>;
				object statusObj, permissionObj;
				if (permissionData != null
				    && permissionData.TryGetValue("status", out statusObj) && statusObj is string
				    	&& permissionData.TryGetValue("permission", out permissionObj) && permissionObj is string)
				{
					// Entries that are malformed or carry any status other than granted or
					// declined are skipped silently.
					if (statusObj as string == "granted")
					{
						permissionsGranted.Add(permissionObj as string);
					}
					else if (statusObj as string == "declined")
					{
						permissionsDeclined.Add(permissionObj as string);
					}
				}  
			}
			
			return true;
		}
	
		// Helper method to retrieve recursively down through each dictionary as we go through tree levels and stop when we get dict or value.
		public static object GetMemberFromSubTree (IDictionary<string, object> dataDict, params string[] treeLevels)
		{
			IDictionary<string, object> currentDict = dataDict;
			// The loop descends through every key but the last; for ("picture", "data", "url") it
			// moves into dataDict["picture"] then ["data"], and the final lookup reads ["url"].
			for (int i = 0; i < treeLevels.Length - 1; i++)
			{
				object currentLevelObj;
				if (currentDict.TryGetValue(treeLevels[i], out currentLevelObj))
				{
					currentDict = currentLevelObj as IDictionary<string, object>;
					// A missing key or a non-dictionary value on the way makes the whole lookup
					// return null.
					if (currentDict == null)
					{
						break;
					}
				}
				else
				{
					currentDict = null;
					break;
				}
			}
			
			object targetObj;
			if (currentDict != null && currentDict.TryGetValue(treeLevels[treeLevels.Length - 1], out targetObj))
			{
				return targetObj;
			}
			
			return null;
		}
	}
}
