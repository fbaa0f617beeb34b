/*
 * Groups hotkey action models under a category key and a section key, and turns both keys into
 * display names through the indexer L from the base class.
 */
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;

public class HotkeySectionModel : DynamicLocalizedNotifyPropertyChangedBase
{
    private readonly TranslationKey _categoryNameKey;
    private readonly TranslationKey _sectionNameKey;
    private readonly IList<HotkeyActionModel> _items;

    public HotkeySectionModel(TranslationKey categoryNameKey, TranslationKey sectionNameKey, IList<HotkeyActionModel> items)
    {
        _categoryNameKey = categoryNameKey;
        _sectionNameKey = sectionNameKey;
        _items = items;
    }

    public TranslationKey CategoryNameKey => _categoryNameKey;
    public TranslationKey SectionNameKey => _sectionNameKey;

    [LocalizedProperty]
    public string CategoryName => L[CategoryNameKey];
    
    [LocalizedProperty]
    public string SectionName => L[SectionNameKey];

    /// <summary>
    /// Returns the same list object passed to the constructor, so changes made through either
    /// reference show in both.
    /// </summary>
    public IList<HotkeyActionModel> Items => _items;
}
