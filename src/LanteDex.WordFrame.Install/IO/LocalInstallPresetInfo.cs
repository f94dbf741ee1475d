/*
 * Wraps a preset file on local disk: the constructor loads its PresetInfo through a new
 * PresetManager and keeps the path, and Name and Description read through to that loaded info.
 */
using LanteDex.WordFrame.Presets;

namespace LanteDex.WordFrame.Install.IO {
    class LocalInstallPresetInfo {

        public string Name { get { return this.PresetInfo.Name; } }
        public string Description { get { return this.PresetInfo.Description; } }
        public string LocalFilePath { get; set; }
        public PresetInfo PresetInfo { get; set; }

        public LocalInstallPresetInfo(string localFilePath) {
            PresetManager presetManager = new PresetManager();
            this.PresetInfo = presetManager.LoadPresetInformation(localFilePath);
            this.LocalFilePath = localFilePath;
        }
    }
}
