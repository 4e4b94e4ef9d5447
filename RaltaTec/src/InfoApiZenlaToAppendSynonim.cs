/*
 * Fixed request types for adding or deleting synonyms (translations) and exceptions of brands,
 * aromas, concentrations, genders, packages and flankers. Each one targets the same script,
 * "/service/get_gingerPM_data.php". Only the Action value tells the server which table and
 * operation is meant. None of them adds parameters, so any data for the row must be put into
 * Headers or sent as post content by the caller.
 */
using System;

namespace RaltaTec
{
    /// <summary>
    /// Each constructor runs after the base constructor and sets only DisplayName, PHPFile and
    /// Action. CreateAction, UpdateAction and DeleteAction stay null, and Headers stays empty.
    /// </summary>
    public class InfoApiZenlaToAppendAromatSynonim : InfoApiZenlaTo
    {
        public InfoApiZenlaToAppendAromatSynonim(MobilePMService owner) : base(owner)
        {
            DisplayName = "Добавление синонима аромата";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "add_new_line_translation";
        }
    }

    /// <summary>
    /// Exception requests follow the same pattern as synonym requests. They differ only in the
    /// "_exception" suffix of the action name in place of "_translation".
    /// </summary>
    public class InfoApiZenlaToAppendAromatException : InfoApiZenlaTo
    {
        public InfoApiZenlaToAppendAromatException(MobilePMService owner) : base(owner)
        {
            DisplayName = "Добавление исключения аромата";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "add_new_line_exception";
        }
    }

    public class InfoApiZenlaToAppendBrandSynonim : InfoApiZenlaTo
    {
        public InfoApiZenlaToAppendBrandSynonim(MobilePMService owner) : base(owner)
        {
            DisplayName = "Добавление синонима бренда";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "add_new_brand_translation";
        }
    }

    public class InfoApiZenlaToAppendBrandException : InfoApiZenlaTo
    {
        public InfoApiZenlaToAppendBrandException(MobilePMService owner) : base(owner)
        {
            DisplayName = "Добавление исключения бренда";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "add_new_brand_exception";
        }
    }

    public class InfoApiZenlaToAppendConcentreeSynonim : InfoApiZenlaTo
    {
        public InfoApiZenlaToAppendConcentreeSynonim(MobilePMService owner) : base(owner)
        {
            DisplayName = "Добавление синонима концентрации";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "add_new_concentree_translation";
        }
    }

    public class InfoApiZenlaToAppendConcentreeException : InfoApiZenlaTo
    {
        public InfoApiZenlaToAppendConcentreeException(MobilePMService owner) : base(owner)
        {
            DisplayName = "Добавление исключения концентрации";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "add_new_concentree_exception";
        }
    }

    public class InfoApiZenlaToAppendGenderSynonim : InfoApiZenlaTo
    {
        public InfoApiZenlaToAppendGenderSynonim(MobilePMService owner) : base(owner)
        {
            DisplayName = "Добавление синонима гендера";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "add_new_gender_translation";
        }
    }

    public class InfoApiZenlaToAppendGenderException : InfoApiZenlaTo
    {
        public InfoApiZenlaToAppendGenderException(MobilePMService owner) : base(owner)
        {
            DisplayName = "Добавление исключения гендера";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "add_new_gender_exception";
        }
    }

    /// <summary>
    /// The package category uses "package" in its action names, not "pack" as in the class name.
    /// </summary>
    public class InfoApiZenlaToAppendPackSynonim : InfoApiZenlaTo
    {
        public InfoApiZenlaToAppendPackSynonim(MobilePMService owner) : base(owner)
        {
            DisplayName = "Добавление синонима упаковки";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "add_new_package_translation";
        }
    }

    public class InfoApiZenlaToAppendPackException : InfoApiZenlaTo
    {
        public InfoApiZenlaToAppendPackException(MobilePMService owner) : base(owner)
        {
            DisplayName = "Добавление исключения упаковки";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "add_new_package_exception";
        }
    }

    /// <summary>
    /// The flanker pair takes its owner under the name service. It is passed to the base
    /// constructor in the same way as owner is in the other classes.
    /// </summary>
    public class InfoApiZenlaToAppendFlankerSynonim : InfoApiZenlaTo
    {
        public InfoApiZenlaToAppendFlankerSynonim(MobilePMService service) : base(service)
        {
            DisplayName = "Добавление перевода фланкера";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "add_new_flanker_translation";
        }
    }

    public class InfoApiZenlaToAppendFlankerException : InfoApiZenlaTo
    {
        public InfoApiZenlaToAppendFlankerException(MobilePMService service) : base(service)
        {
            DisplayName = "Добавление исключения фланкера";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "add_new_flanker_exception";
        }
    }

    /// <summary>
    /// A single action deletes exceptions of every category named in the display name. This request
    /// does not say which category or row is meant, because its Headers start empty.
    /// </summary>
    public class InfoApiZenlaToDeleteException : InfoApiZenlaTo
    {
        public InfoApiZenlaToDeleteException(MobilePMService owner) : base(owner)
        {
            DisplayName = "Удаление исключения Бренда, Аромата, Концентрации, Упаковки, Гендера";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "delete_exception";
        }
    }

    /// <summary>
    /// The counterpart for synonyms. One action, "delete_translation", covers all categories, and
    /// no parameters are preset.
    /// </summary>
    public class InfoApiZenlaToDeleteSynonim : InfoApiZenlaTo
    {
        public InfoApiZenlaToDeleteSynonim(MobilePMService owner) : base(owner)
        {
            DisplayName = "Удаление перевода Бренда, Аромата, Концентрации, Упаковки, Гендера";
            PHPFile = "/service/get_gingerPM_data.php";
            Action = "delete_translation";
        }
    }
}
