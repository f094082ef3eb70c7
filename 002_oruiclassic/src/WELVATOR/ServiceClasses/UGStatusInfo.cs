using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Full;

namespace WELVATOR.ServiceClasses
{
	/// <summary>
	/// Класс для пересылки информации по данным о статусе
	/// </summary>
	public class UGStatusInfo
	{
		/// <summary>
		/// Приоритет сообщения
		/// </summary>
		public StatusMessagePriority Priority { get; private set; }

		/// <summary>
		/// Значение ProgressBar
		/// </summary>
		public int ProgressValue { get; set; }

		/// <summary>
		/// максимальное значение для ProgressBar
		/// </summary>
		public int ProgressRange { get; set; }

		/// <summary>
		/// Текст ошибки
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Записывать ли сообщения в журнал в ES
		/// </summary>
		public bool SaveToES { get; private set; }

		/// <summary>
		/// Id рабочей области
		/// </summary>
		public int WorkspaceId { get; private set; }

		/// <summary>
		/// Status message for the UI; defaults give a normal-priority empty message with no
		/// progress. A progress value or range of -1 is the default when no progress position is
		/// given, and workspace 0 when none is named.
		/// </summary>
		public UGStatusInfo(StatusMessagePriority priority = StatusMessagePriority.MP_NORMAL, int progressValue = -1, int progressRange = -1, string text = "", bool saveToES = false, int workspaceId = 0)
		{
			// Priority, SaveToES and WorkspaceId are set only here, while progress and text stay
			// writable after construction.
			Priority = priority;
			ProgressValue = progressValue;
			ProgressRange = progressRange;
			Text = text;
			SaveToES = saveToES;
			WorkspaceId = workspaceId;
		}
	}

	/// <summary>
	/// Status message that also carries the read speed and report rows.
	/// </summary>
	public class UGStatusInfoEx: UGStatusInfo
	{
		/// <summary>
		/// Отчет
		/// </summary>
		public List<ReportRow> Report { get; private set; }

		/// <summary>
		/// Скорость чтения данных
		/// </summary>
		public UInt32 ReadSpeed { get; private set; }

		public UGStatusInfoEx(UInt32 readSpeed, List<ReportRow> report, StatusMessagePriority priority = StatusMessagePriority.MP_NORMAL, int progressValue = -1, int progressRange = -1, string text = "", bool saveToES = false, int workspaceId = 0)
			: base(priority, progressValue, progressRange, text, saveToES, workspaceId)
		{
			ReadSpeed = readSpeed;
			// The list is stored as given, so it may be null and later changes to it show through
			// Report.
			Report = report;
		}
	}
}
