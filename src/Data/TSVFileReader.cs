/*
 * Parses tab-separated text into a grid of cell strings, optionally taking the first line as
 * column headers. Cells are read by row and column index, or in sequence through a cursor that
 * each typed getter advances by one cell. All typed getters read through GetString(), so a failed
 * read gives an empty string that then parses to a default.
 */
using System.Collections.Generic;
using MelriLor.Core;
using Random=UnityEngine.Random;
using System.Linq;
using MelriLor.FenbeLio.Core;
using UnityEngine;
using System;

namespace Data
{
	public class TSVFileReader 
	{												
		public TSVFileReader(string text, bool hasTitleRow)
		{
			HasTitleRow = hasTitleRow;
			
			// Split by line
			string[] lines = text.Split('\n');
			
			List<string[]> rows = new List<string[]>();
				
			// Strip header line if there is one
			if (lines.Length > 0)
			{
				if (HasTitleRow)
				{					
					string header = lines[0].TrimEnd('\r');
					
					if (header.Trim().Length != 0)
					{
						this.ColumnHeaders = header.Split('\t');
					}
				}
			
				int startRow = HasTitleRow ? 1 : 0;
				
				// Convert into an array of arrays of cell strings
				for(int i = startRow; i < lines.Length; ++i)
				{
					// Carriage returns become spaces rather than being removed, so trimming the
					// last cell drops the one left by a CRLF line ending.
					string row = lines[i].Replace('\r', ' ');
					
					// Whitespace-only lines are skipped, so row indices count only non-blank lines
					// after the header.
					if (row.Trim().Length != 0)
					{
						string[] cells = row.Split('\t');
						cells[cells.Length - 1] = cells[cells.Length - 1].Trim();
						rows.Add(cells);
					}				
				}
	
				this.Data = rows.ToArray();			
			}
			Reset();
		}
					
		// Read in header and rows
		private string[][] Data
		{
			get;
			set;
		}
		
		public int NumRows
		{
			get { return this.Data.Length; }
		}
		
		public int NumColumns
		{
			get 
			{
				if(NumRows > 0)
				{
					// The column count comes from the first data row only; other rows may differ
					// in length (see GetRowColumnCount).
					return this.Data[0].Length;
				}
				else
				{
					return 0;
				}
			}
		}	

		private string[] ColumnHeaders
		{
			get;
			set;
		}
		
		private bool HasTitleRow
		{
			get;
			set;
		}
		
		private int CurrentRow
		{
			get;
			set;
		}
		
		private int CurrentColumn
		{
			get;
			set;
		}
		
		public void Reset()
		{
			this.CurrentColumn = 0;
			this.CurrentRow = 0;
		}
		
		public int GetRowColumnCount(int row)
		{
			return this.Data[row].Length;
		}
		
		public string GetString(int row, int column)
		{
			return Data[row][column];
		}
		
		public string GetString(int row, string columnName)
		{
			if (HasTitleRow)
			{
				int columnIndex = -1;
				// The loop does not stop at a match, so if two headers share a name, the later
				// column is used.
				for(int i = 0; i < this.ColumnHeaders.Length; ++i)
				{
					if (this.ColumnHeaders[i] == columnName)
					{
						columnIndex = i;
					}
				}
				
				if (columnIndex >= 0)
				{
					return GetString(row, columnIndex);
				}
			}
			
			Log.Warning("Invalid column name specified: " + columnName);
			return string.Empty;
		}

		/// <summary>
		/// Returns the cursor cell and moves right, wrapping to column 0 of the next row past each
		/// row's end. For rows [a,b] and [c], three calls return a, b, c. A read past the end
		/// throws inside the try, which logs the position and returns an empty string without
		/// moving the cursor.
		/// </summary>
		public string GetString()
		{
			try
			{
				string result = Data[CurrentRow][CurrentColumn];

				CurrentColumn ++;
				
				// New row
				if(CurrentColumn >= Data[CurrentRow].Length)
				{
					CurrentColumn = 0;					
					CurrentRow ++;
				}
				
				return result;
			}
			catch(System.Exception e)
			{
				Log.Warning("Invalid value at [" + CurrentRow + "][" + CurrentColumn + "]: "+ e.ToString());
			}
			
			return string.Empty;
		}
		
		public int GetInt()
		{
			int result = 0;
			// Empty or unparseable text yields 0, since TryParse writes 0 on failure.
			int.TryParse(GetString(), out result);
			return result;
		}
		
		public float GetFloat()
		{
			double result = 0f;
			double.TryParse(GetString(),out result);
			return (float)result;
		}
		
		public bool GetBool()
		{
			string data = GetString();

			// Only "1" or "true" in any letter case count as true, so an empty read is false.
			if (data == "1" || data.ToLower() == "true")
			{
				return true;
			}
			
			return false;
		}
		
		public Vector3 GetVector3()
		{
			// Reads "x,y,z". Missing parts stay 0, and so do unparseable ones, so "1.5,2" gives
			// (1.5, 2, 0).
			string [] results = GetString().Split(',');
			Vector3 result = Vector3.zero;
	
			if(results.Length > 0)
			{
				float.TryParse(results[0], out result.x);	
			}
			
			if(results.Length > 1)
			{
				float.TryParse(results[1], out result.y);	
			}
			
			if(results.Length > 2)
			{
				float.TryParse(results[2], out result.z);	
			}
			
			return result; 
		}
		
		public Quaternion GetQuaternion()
		{
			string [] results = GetString().Split(',');
			// Starts from identity, so omitted trailing parts keep its values (w = 1), while a
			// present but unparseable part becomes 0.
			Quaternion result = Quaternion.identity;
	
			if(results.Length > 0)
			{
				float.TryParse(results[0], out result.x);	
			}
			
			if(results.Length > 1)
			{
				float.TryParse(results[1], out result.y);	
			}
			
			if(results.Length > 2)
			{
				float.TryParse(results[2], out result.z);	
			}

			if(results.Length > 3)
			{
				float.TryParse(results[3], out result.w);	
			}
			
			return result;
		}
		
		public Color GetColour()
		{
			string [] results = GetString().Split(',');
			// Starts from white, so "1,0,0" gives opaque red because alpha keeps white's 1.
			Color result = Color.white;
	
			if(results.Length > 0)
			{
				float.TryParse(results[0], out result.r);	
			}
			
			if(results.Length > 1)
			{
				float.TryParse(results[1], out result.g);	
			}
			
			if(results.Length > 2)
			{
				float.TryParse(results[2], out result.b);	
			}

			if(results.Length > 3)
			{
				float.TryParse(results[3], out result.a);	
			}

			return result; 
		}
		
		public T GetEnum<T>()
		{
			// Enum.Parse here is case-sensitive and throws for a non-member name, including the
			// empty string from a failed read.
			return (T)Enum.Parse(typeof(T),GetString());
		}
		
		public bool IsEmpty()
		{
			// Checks the cursor cell without advancing, so an empty cell can be told apart before
			// a typed getter consumes it.
			string data = Data[CurrentRow][CurrentColumn];
			return data.Length == 0;
		}		
	}	
}	
