using System.Collections.Generic;
using System.Linq;

namespace Belririx
{
	/// <summary>
	/// Which answers of one choice were picked and how often, kept as the JSON list
	/// [{"Index":i,"Count":n},...] that the server stores in the selection logs.
	/// </summary>
	public class SelectionHistory
	{
		public enum Status
		{
			Unknown,
			NotSelected,
			FirstSelect,
			Selected,
			MostSelected,
		}

		public class Content
		{
			public int Index;
			public int Count;
		}

		public List<Content> Contents = new List<Content>();

		public SelectionHistory(int index)
		{
			Add(index);
		}

		public SelectionHistory(string json)
		{
			Merge(json);
		}

		public void Add(int index)
		{
			Add(index, 1);
		}

		void Add(int index, int count)
		{
			var content = Contents.FirstOrDefault(c => c.Index == index);
			if (content == null)
			{
				Contents.Add(new Content { Index = index, Count = count });
			}
			else
			{
				content.Count += count;
			}
		}

		/// <summary>
		/// Adds the counts of a stored JSON list to this history.
		/// </summary>
		public void Merge(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return;
			}
			foreach (var c in LitJson.JsonMapper.ToObject<List<Content>>(json))
			{
				Add(c.Index, c.Count);
			}
		}

		/// <summary>
		/// Unknown: never picked. NotSelected: listed with no pick. FirstSelect: the first answer
		/// ever picked. MostSelected: picked more often than any other. Selected: otherwise picked.
		/// </summary>
		public Status Check(int index)
		{
			var content = Contents.FirstOrDefault(c => c.Index == index);
			if (content == null)
			{
				return Status.Unknown;
			}
			if (content.Count <= 0)
			{
				return Status.NotSelected;
			}
			if (Contents[0] == content)
			{
				return Status.FirstSelect;
			}
			if (Contents.All(c => c == content || c.Count < content.Count))
			{
				return Status.MostSelected;
			}
			return Status.Selected;
		}

		public string ToJson()
		{
			return LitJson.JsonMapper.ToJson(Contents);
		}
	}
}
