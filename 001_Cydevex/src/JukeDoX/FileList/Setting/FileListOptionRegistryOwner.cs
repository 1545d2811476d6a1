/*
 * Declares the file-list settings record, which is serialized as a data contract with its members
 * in a fixed order, and the owner that works with it through the JsonSettingRegistry it hands to
 * its base. Every path default is a SpecialPath made from a named base location, and two of them
 * add a relative part.
 */
namespace Cydevex.JukeDoX.FileList.Setting
{
    [System.Runtime.Serialization.DataContract]
    public sealed partial record class FileListOption : Cydevex.Extensions.Options.OptionsRecordBase
    {
        /// <summary>
        /// Each Order value fixes this member's position in the serialized form, so the numbers
        /// must stay unique and stable for saved settings to line up.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 1)]
        public Cydevex.Extensions.Location.SpecialPath NewFileFolder { get; set; } = new(Cydevex.Extensions.Location.SpecialPath.LocalUserDocuments);

        [System.Runtime.Serialization.DataMember(Order = 2)]
        public Cydevex.Extensions.Location.SpecialPath DefaultPlayList { get; set; } = new(Cydevex.Extensions.Location.SpecialPath.LocalAppDataSetting, System.IO.Path.Combine("Cydevex", "JukeDoX4"));

        [System.Runtime.Serialization.DataMember(Order = 3)]
        public Cydevex.Extensions.Location.SpecialPath MostRecentlyUsedList { get; set; } = new(Cydevex.Extensions.Location.SpecialPath.Current, System.IO.Path.Combine("Parameters", "MostRecentlyUsed.json"));

        /// <summary>
        /// With no initializer this starts as false.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 4)]
        public bool SelectNewOpenedFile { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 5)]
        public int MostRecentlyUsedCollectionCapacity { get; set; } = 10;
    }

    [Cydevex.SourceGenerators.Options.RecordObservableMember(typeof(FileListOption), "CurrentValue", "Internal", false)]
    public sealed partial class FileListOptionOwner : Cydevex.Extensions.Options.OptionsOwner<FileListOption>
    {
        /// <summary>
        /// The registry goes straight to the base class, which this owner does not extend.
        /// </summary>
        public FileListOptionOwner(Cydevex.Extensions.Options.JsonSettingRegistry settingRegistry) : base(settingRegistry) { }
    }
}
