namespace RaltaTec
{
    public enum SearchIndexFieldType
    {
        none,
        // ignore case
        whole,
        // ignore case and symbols
        lexem
    }

    public enum ZenlaToItemType
    {
        unkown,
        brand,
        line,
        conc,
        gender,
        pack,
        flanker
    }

    public enum OfferLoadResult
    {
        successfull,
        sourceMissing,
        sourceNotExists,
        notAllRequiedMapped,
        errorDuringLoad,
        casheMissing,
        loaderMissing,
        allDataMissing,
        noTableMarked,
        ok = successfull,
        LoadOk = successfull,
        Succes = successfull,
        NoTemplate = sourceMissing,
        UnavaliableTemplate = sourceNotExists,
        NoFile = casheMissing,
        DifferentTemplate = notAllRequiedMapped
    }

    public enum OfferColumnType
    {
        undefined,
        nativeName,
        nativePrice,
        custom,
        nativeID,
        barCode,
        comment,
        calculatedPrice,
        productID,
        formattedNativeName,
    }

    public enum OfferSourceFileType
    {
        none = -1,
        xls,
        csv,
        xlsx = xls
    }
    
    public enum OfferSourceType // для exportXml()и импорта
    {
        // не определено, возможно ошибка чтения элемента
        unkown,
        // лежит внутри PM в каталоге Data, если файл уже был скачан
        // или останется после распаковки архива
        internalFile = 5,
        //  ложит пользователь и определяет его местоположение
        externalFileXLS = 10,
        externalFileCSV = 15,
        // база данных, подключеной к Core PM
        database = 20,
        innerFile = internalFile,
    }

    public enum MobilePMExportDBFileFormat
    {
        native,
        zip,
        sqlite3 = native
    }

    public enum MobilePMGingerAppType
    {
        // Ginger Price Master
        gingerPM,
        // Ginger 7
        ginger7,
        // Ginger 4.1
        ginger41,
        // Ginger 4
        ginger4,
        // Portable Ginger PM
        gingerPMPortable,
        // пакетная выгрузка для Android
        AndroidBached,
        ZenlaToDesktop = gingerPM,
        PC_INSTALLATION = gingerPM,
        USB = gingerPMPortable,
    }

    public enum MobilePMQueryMethod
    {
        post,
        get
    }

    public enum MobilePMOfferState
    {
        // пока не проверялись данные
        unkown,
        // все новое, старого нет
        haveNew,
        // все старое, новго нет
        haveOld,
        // и старое и новое, проверяется список
        haveMany,
        // не удалось определить партнера
        unkownPartner,
        // не удалось определить документ
        unkownDocument,
        NewOfferDB = haveNew, UpdatedToLastDB = haveOld, PresentOffersDB = haveMany, NotDefinePartner = unkownPartner, NotPresentOffersDB = unkownDocument
    }

    public enum MappingFieldType
    {
        optional,
        requied,
        none
    }
}
