/*
 * Host services that main window actions call to read the project and its gauges, adjust video
 * trim, and notify the window after edits. The notification methods cover project attributes,
 * input files, gauges, mappings, title, overscan, video profile, chart zoom, graphs, laps,
 * analysis selection, splits and logger data settings. An action changes the data first, then
 * calls the matching method so the window refreshes that part.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using ZedGraph;

namespace UltraGauge.Actions.MainWindowActions;

public interface IActionHandler
{
	Project GetProject();

	Gauge GetGauge(int index);

	void SetVideoTrim(bool startTrim, double trimValue);

	void AutoHookUpGauge(Gauge gauge);

	void ReleaseProjectGauges();

	void OnProjectAttributesChanged();

	void OnProjectDataInputFilesChanged();

	void OnProjectVideoInputFileChanged();

	void OnGaugesChanged(IList<Gauge> gauges);

	/// <summary>
	/// Takes gauge indices rather than gauge objects, unlike OnGaugesChanged, and reports changes
	/// to the gauge list itself.
	/// </summary>
	void OnGaugeListChanged(IList<int> gaugeIndices);

	void OnGaugeInputMappingsChanged();

	void OnTitleChanged();

	void OnOverscanSettingsChanged();

	void OnVideoProfileChanged();

	void OnChartZoom(ZedGraphControl z1, List<ZoomState> zoomStateList);

	void OnChartUnzoom(ZedGraphControl z1, List<ZoomState> zoomStateList);

	void OnFixedAspectChartZoom(ZedGraphControl z1, Chart chart, Chart.ZoomInfo zoom);

	void OnAddChartGraph(Chart chart, DataProfile logger, DataProfile refLogger, string graphName, string category, int colorIndex, int xColumn, int yColumn, List<int> lapList);

	void OnRemoveChartGraph(Chart chart, string graphName, string loggerFileName);

	void ChartOnAddLap(Chart.ChartType chartType, UltraGaugeWindow.AnalysisTabInfo ati, int lap);

	void ChartOnRemoveLap(Chart.ChartType chartType, UltraGaugeWindow.AnalysisTabInfo ati, int lap);

	void OnAnalysisSelectionChange(ComboBox combo, int index);

	ZedGraphControl GetChartControl();

	void OnLapToDrawChanged(int loggerIndex);

	void OnDataSettingsChanged(IList<int> loggerIndicies, int selectedLoggerIndex, double currentTimeValue);

	void OnSplitsChanged(int loggerIndex);
}
