using UltraGauge;
using UltraGauge.Actions.MainWindowActions;

namespace GaugeSettingsActions {
  /// <summary>
  /// Replaces the settings of a gauge.
  /// </summary>
  class GaugeSettingsChangeAction : MainWindowAction {
    string preOpBackup;
    int gaugeIndex;
    GaugeSettings oldGaugeSettings;
    string undoBackup;
    GaugeSettings newGaugeSettings;
    string redoBackup;

    /// <summary>
    /// Constructs a GaugeSettingsChangeAction object.
    /// </summary>
    /// <param name="actionHandler">The actionHandler to use.</param>
    /// <param name="preOpBackup">The gauge state prior to any changes happening.</param>
    /// <param name="gaugeIndex">The index of the gauge to change.</param>
    /// <param name="oldGaugeSettings">The settings of the gauge before the change.</param>
    /// <param name="undoBackup">The gauge state to restore on undo.</param>
    /// <param name="newGaugeSettings">The settings of the gauge after the change.</param>
    public GaugeSettingsChangeAction(IActionHandler actionHandler, string preOpBackup, int gaugeIndex, GaugeSettings oldGaugeSettings, string undoBackup, GaugeSettings newGaugeSettings) : base(actionHandler) {
      // This value is overwritten two lines later, so it has no effect.
      this.gaugeIndex = -1;
      this.preOpBackup = preOpBackup;
      this.gaugeIndex = gaugeIndex;
      this.oldGaugeSettings = oldGaugeSettings;
      this.undoBackup = undoBackup;
      this.newGaugeSettings = newGaugeSettings;
    }

    /// <summary>
    /// A member of the MainWindowAction pure virtual functions.
    /// </summary>
    public override void Do() {
      Project project = actionHandler.GetProject();
      // The current gauge state is captured before the settings are replaced, so Undo can restore
      // exactly what Do replaced.
      undoBackup = GaugeManager.Singleton.BackupProjectGauge(preOpBackup);
      // A copy is stored so that later edits to the project's entry do not change the settings
      // kept for redo.
      project.GaugeSettingsList[gaugeIndex] = new GaugeSettings(newGaugeSettings);
      // Gauges are released before restoring, so the restore and the SetupGauges call after it
      // work on a fresh set.
      actionHandler.ReleaseProjectGauges();
      // On the first Do redoBackup is still null; after an Undo it holds the state that Undo
      // captured.
      GaugeManager.Singleton.RestoreProjectGaugeFromBackup(project, preOpBackup, redoBackup);
      // Each backup is used once and then dropped, so Do and Undo must alternate.
      redoBackup = null;
      project.SetupGauges(false);
      // Only the changed gauge is reported, so gaugeIndex must still be valid after SetupGauges.
      actionHandler.OnGaugesChanged(new Gauge[] { project.Gauges[gaugeIndex] });
    }

    /// <summary>
    /// A member of the MainWindowAction pure virtual functions.
    /// </summary>
    public override void Undo() {
      Project project = actionHandler.GetProject();
      // This mirrors Do: the state being left is captured as the redo backup before the old
      // settings go back in.
      redoBackup = GaugeManager.Singleton.BackupProjectGauge(preOpBackup);
      project.GaugeSettingsList[gaugeIndex] = new GaugeSettings(oldGaugeSettings);
      actionHandler.ReleaseProjectGauges();
      GaugeManager.Singleton.RestoreProjectGaugeFromBackup(project, preOpBackup, undoBackup);
      undoBackup = null;
      project.SetupGauges(false);
      actionHandler.OnGaugesChanged(new Gauge[] { project.Gauges[gaugeIndex] });
    }

    /// <summary>
    /// A member of the MainWindowAction pure virtual functions.
    /// </summary>
    public override string Tag {
      get { return "GaugeSettingsChangeAction"; }
    }
  }
}
