/*
 * Abstract contract for listing, saving, loading and deleting named room data strings, plus reset
 * data and autoload, with results delivered through the two callback types. Callers reach an
 * implementation through the static Instance property, which stays null until something assigns
 * it.
 */
using System.Collections.Generic;

namespace MS_Interfaces
{
	public abstract class RoomData
	{
		public static RoomData Instance { get; set; }

		public delegate void SaveListUpdate(List<string> currentSaveNames);
		public delegate void SaveDataUpdate(string savename, string saveData);

		public abstract List<string> GetSaveNames();
		public abstract void SaveRoomData(string savename, string data, bool autoload);
		public abstract void UpdateRoomResetData(string data);

		public abstract void RemoveAutoLoad();

		public abstract void DeleteRoomData(string savename);

		public abstract void RequestSaveData(string savename, SaveDataUpdate receiver);
		public abstract void RequestResetData(SaveDataUpdate receiver);

		public abstract void DeleteResetData();

		public abstract void BroadcastAutoLoadToRoom(string savename, string data = null);
		public abstract void RegisterForSaveNameUpdates(SaveListUpdate receiver);

		public abstract void RegisterForAutoload(SaveDataUpdate receiver);
	}
}
