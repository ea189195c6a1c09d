using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using System.Threading;


public class AssetData
{
    //--------------------------------------------------------------------------------
    // Private Self Class
    //--------------------------------------------------------------------------------
    private class AssetDataRaw
    {
        public AuthProviderType[] AuthProviderType { get; set; }
        
        public AbilityType[] AbilityType { get; set; }
        public DeviceType[] DeviceType { get; set; }
        public CardGradeType[] CardGradeType { get; set; }
        public InventoryType[] InventoryType { get; set; }
        public ProvidableType[] ProvidableType { get; set; }
        public ProvideOptionType[] ProvideOptionType { get; set; }
        public MoneyType[] MoneyType { get; set; }
        public MissionType[] MissionType { get; set; }
        public PaymentType[] PaymentType { get; set; }
        public ScoreType[] ScoreType { get; set; }
        public DifficultType[] DifficultType { get; set; }
        public LeagueType[] LeagueType { get; set; }
        public LeagueStateType[] LeagueStateType { get; set; }
        public PositionType[] PositionType { get; set; }
        public GiftPointType[] GiftPointType { get; set; }

        public ResourceURLData[] ResourceURLData { get; set; }
        public BadNicknameData[] BadNicknameData { get; set; }
        public GiftData[] GiftData { get; set; }
        public LeagueBenefitData[] LeagueBenefitData { get; set; }
        public LeaguePlayoffData[] LeaguePlayoffData { get; set; }
        public InGameConfigData[] InGameConfigData { get; set; }
        public ConfigData[] ConfigData { get; set; }
        public NewsData[] NewsData { get; set; }

        // content - music
        public AlbumData[] AlbumData { get; set; }
        public ChallengeMissionData[] ChallengeMissionData { get; set; }
        public MissionGotchaData[] MissionGotchaData { get; set; }
        public MusicData[] MusicData { get; set; }
        public MusicBalanceData[] MusicBalanceData { get; set; }

        // content - card
        public ArtistData[] ArtistData { get; set; }
        public TeamData[] TeamData { get; set; }
        public CardGradeBonusData[] CardGradeBonusData { get; set; }
        public CardThemeData[] CardThemeData { get; set; }
        public CardGotchaData[] CardGotchaData { get; set; }
        public SpecialCardData[] SpecialCardData { get; set; }
        public CardSpecialBalanceData[] CardSpecialBalanceData { get; set; }
        public CardData[] CardData { get; set; }
        public CardBalanceData[] CardBalanceData { get; set; }
        public CardIntensifyData[] CardIntensifyData { get; set; }

        public CodeLocaleData[] CodeLocaleData { get; set; }
        public LocaleData[] LocaleData { get; set; }

        // storeItem
        public CashStoreData[] CashStoreData { get; set; }
        public GoldStoreData[] GoldStoreData { get; set; }
        public PlayTicketStoreData[] PlayTicketStoreData { get; set; }
        public CardStoreData[] CardStoreData { get; set; }
        public CardInvenExpandStoreData[] CardInvenExpandStoreData { get; set; }
        public NicknameChangerStoreData[] NicknameChangerStoreData { get; set; }
        public GameItemStoreData[] GameItemStoreData { get; set; }
        // [/accesors]
    }

    //--------------------------------------------------------------------------------
    // CallBack
    //--------------------------------------------------------------------------------
    public delegate void OnOpenCallback(bool isSUcceed);

    //--------------------------------------------------------------------------------
    // Property & Name
    //--------------------------------------------------------------------------------
    public static string FileName_Downloaded {
        get { return "assetData.json"; }
    }

    public static string FilePath_DownloadedFolder {
        get { return UnityPath.DocumentPath + "/Data/"; }
    }

    public static string FilePath_Downloaded {
        get { return FilePath_DownloadedFolder + FileName_Downloaded; }
    }

    // progress
    public static float Progress
    {
        get { return CurrentProgress / 48f; }
    }

    // status
    public static int CurrentProgress { get; private set; }
    public static bool IsDone { get; private set; }

    //--------------------------------------------------------------------------------
    // Open & Close
    //--------------------------------------------------------------------------------
    public static void Open(OnOpenCallback callback)
    {
        IsDone = false;

        string jsonText;
        {
            ulong delta = SEQ.seq.seq_platform_time_ms();
            #if UNITY_EDITOR || UNITY_STANDALONE
            jsonText = File.ReadAllText(FilePath_Downloaded, Encoding.UTF8);
            #elif UNITY_WP8
            jsonText = WP8FileManager.instance.ReadFile(FilePath_Downloaded);
            #elif UNITY_ANDROID
            jsonText = AndroidFileManager.instance.ReadFile(FilePath_Downloaded);
            #elif UNITY_IPHONE
            jsonText = IosFileManager.instance.ReadFile(FilePath_Downloaded);
            #endif
        }
        CoroutineTaskManager.AddTask(Build(jsonText, callback));
    }

    public static void Close()
    {
        IsDone = false;

        //--------------------------------------------------------------------------------
        AuthProviderType.Close();
        //--------------------------------------------------------------------------------
        AbilityType.Close();
        DeviceType.Close();
        CardGradeType.Close();
        InventoryType.Close();
        ProvidableType.Close();
        ProvideOptionType.Close();
        MoneyType.Close();
        MissionType.Close();
        PaymentType.Close();
        ScoreType.Close();
        DifficultType.Close();
        LeagueType.Close();
        LeagueStateType.Close();
        PositionType.Close();
        GiftPointType.Close();

        ResourceURLData.Close();
        BadNicknameData.Close();
        GiftData.Close();
        LeagueBenefitData.Close();
        LeaguePlayoffData.Close();
        InGameConfigData.Close();
        ConfigData.Close();
        NewsData.Close();

        // content - music
        AlbumData.Close();
        ChallengeMissionData.Close();
        MissionGotchaData.Close();
        MusicData.Close();
        MusicBalanceData.Close();

        // content - card
        ArtistData.Close();
        TeamData.Close();
        CardGradeBonusData.Close();
        CardThemeData.Close();
        CardGotchaData.Close();
        SpecialCardData.Close();
        CardSpecialBalanceData.Close();
        CardData.Close();
        CardBalanceData.Close();
        CardIntensifyData.Close();

        CodeLocaleData.Close();
        LocaleData.Close();

        // storeItem
        CashStoreData.Close();
        GoldStoreData.Close();
        PlayTicketStoreData.Close();
        CardStoreData.Close();
        CardInvenExpandStoreData.Close();
        NicknameChangerStoreData.Close();
        GameItemStoreData.Close();
        // [/accesors]
    }

    private static IEnumerator Build(string jsonText, OnOpenCallback callback)
    {
        WaitForEndOfFrame wfef = new WaitForEndOfFrame();

        // json text Deserialize -> AssetDataRaw
        bool isJsonLoadingFailed = false;
        bool isJsonLoadingDone = false;
        AssetDataRaw assetDataRaw = null;
        {
            Thread jsonThread = new Thread(() =>
            {
                try
                {
                    assetDataRaw = JsonConvert.DeserializeObject<AssetDataRaw>(jsonText);
                }
                catch(System.Exception e) 
                {
                    Debug.LogWarning(e);
                    Debug.LogWarning("aseet build failed: Raw");
                    Debug.LogWarning("aseet build failed: ALL");
                    isJsonLoadingFailed = true;
                }

                isJsonLoadingDone = true;
            });
            jsonThread.Start();
            do
            {
                yield return wfef;
            } while(isJsonLoadingDone == false);
        }
        if(isJsonLoadingFailed) { callback(false); yield break; }

        // open
        CurrentProgress = 0;
        {
            yield return wfef;
            OpenAssets<AuthProviderType>(assetDataRaw.AuthProviderType);
            //--------------------------------------------------------------------------------
            yield return wfef;
            OpenAssets<AbilityType>(assetDataRaw.AbilityType);
            yield return wfef;
            OpenAssets<DeviceType>(assetDataRaw.DeviceType);
            yield return wfef;
            OpenAssets<CardGradeType>(assetDataRaw.CardGradeType);
            yield return wfef;
            OpenAssets<InventoryType>(assetDataRaw.InventoryType);
            yield return wfef;
            OpenAssets<ProvideOptionType>(assetDataRaw.ProvideOptionType);
            yield return wfef;
            OpenAssets<ProvidableType>(assetDataRaw.ProvidableType);
            yield return wfef;
            OpenAssets<MoneyType>(assetDataRaw.MoneyType);
            yield return wfef;
            OpenAssets<MissionType>(assetDataRaw.MissionType);
            yield return wfef;
            OpenAssets<PaymentType>(assetDataRaw.PaymentType);
            yield return wfef;
            OpenAssets<ScoreType>(assetDataRaw.ScoreType);
            yield return wfef;
            OpenAssets<DifficultType>(assetDataRaw.DifficultType);
            yield return wfef;
            OpenAssets<LeagueType>(assetDataRaw.LeagueType);
            yield return wfef;
            OpenAssets<LeagueStateType>(assetDataRaw.LeagueStateType);
            yield return wfef;
            OpenAssets<PositionType>(assetDataRaw.PositionType);
            yield return wfef;
            OpenAssets<GiftPointType>(assetDataRaw.GiftPointType);

            yield return wfef;
            OpenAssets<ResourceURLData>(assetDataRaw.ResourceURLData);
            yield return wfef;
            OpenAssets<BadNicknameData>(assetDataRaw.BadNicknameData);
            yield return wfef;
            OpenAssets<GiftData>(assetDataRaw.GiftData);
            yield return wfef;
            OpenAssets<LeagueBenefitData>(assetDataRaw.LeagueBenefitData);
            yield return wfef;
            OpenAssets<LeaguePlayoffData>(assetDataRaw.LeaguePlayoffData);
            yield return wfef;
            OpenAssets<InGameConfigData>(assetDataRaw.InGameConfigData);
            yield return wfef;
            OpenAssets<ConfigData>(assetDataRaw.ConfigData);
            yield return wfef;
            OpenAssets<NewsData>(assetDataRaw.NewsData);

            // content - music
            yield return wfef;
            OpenAssets<AlbumData>(assetDataRaw.AlbumData);
            yield return wfef;
            OpenAssets<ChallengeMissionData>(assetDataRaw.ChallengeMissionData);
            yield return wfef;
            OpenAssets<MissionGotchaData>(assetDataRaw.MissionGotchaData);
            yield return wfef;
            OpenAssets<MusicData>(assetDataRaw.MusicData);
            yield return wfef;
            OpenAssets<MusicBalanceData>(assetDataRaw.MusicBalanceData);

            // content - card
            yield return wfef;
            OpenAssets<ArtistData>(assetDataRaw.ArtistData);
            yield return wfef;
            OpenAssets<TeamData>(assetDataRaw.TeamData);
            yield return wfef;
            OpenAssets<CardGradeBonusData>(assetDataRaw.CardGradeBonusData);
            yield return wfef;
            OpenAssets<CardThemeData>(assetDataRaw.CardThemeData);
            yield return wfef;
            OpenAssets<CardGotchaData>(assetDataRaw.CardGotchaData);
            yield return wfef;
            OpenAssets<SpecialCardData>(assetDataRaw.SpecialCardData);
            yield return wfef;
            OpenAssets<CardSpecialBalanceData>(assetDataRaw.CardSpecialBalanceData);
            yield return wfef;
            OpenAssets<CardData>(assetDataRaw.CardData);
            yield return wfef;
            OpenAssets<CardBalanceData>(assetDataRaw.CardBalanceData);
            yield return wfef;
            OpenAssets<CardIntensifyData>(assetDataRaw.CardIntensifyData);

            // [added]
            yield return wfef;
            OpenAssets<CodeLocaleData>(assetDataRaw.CodeLocaleData);
            yield return wfef;
            OpenAssets<LocaleData>(assetDataRaw.LocaleData);

            // storeItem
            yield return wfef;
            OpenAssets<CashStoreData>(assetDataRaw.CashStoreData);
            yield return wfef;
            OpenAssets<GoldStoreData>(assetDataRaw.GoldStoreData);
            yield return wfef;
            OpenAssets<PlayTicketStoreData>(assetDataRaw.PlayTicketStoreData);
            yield return wfef;
            OpenAssets<CardStoreData>(assetDataRaw.CardStoreData);
            yield return wfef;
            OpenAssets<CardInvenExpandStoreData>(assetDataRaw.CardInvenExpandStoreData);
            yield return wfef;
            OpenAssets<NicknameChangerStoreData>(assetDataRaw.NicknameChangerStoreData);
            yield return wfef;
            OpenAssets<GameItemStoreData>(assetDataRaw.GameItemStoreData);
            // [/accesors]
            yield return wfef;
        }

        IsDone = true;
        callback(true);
    }

    private static void OpenAssets<T>(T[] datas)
        where T : class
    {
        System.Type t = typeof(T);
        try
        {
            t.GetMethod("Open").Invoke(null, new object[]{datas});
        }
        catch(System.Exception e) 
        {
            Debug.LogWarning("Aseet Build Failed: " + t + ", Execptrion = " + e);
        }
        AssetData.CurrentProgress++;
    }

    // [accesors]
    //--------------------------------------------------------------------------------
    // Install save
    //--------------------------------------------------------------------------------
    public static Coroutine Install(byte[] bytes, int newAssetVersion)
    {
        return CoroutineTaskManager.AddTask(OnInstallTask(bytes, newAssetVersion));
    }

    public static IEnumerator OnInstallTask(byte[] bytes, int newAssetVersion)
    {
        WaitForEndOfFrame wfef = new WaitForEndOfFrame();

        // dir create
        if(!Directory.Exists(FilePath_DownloadedFolder))
        {
            Directory.CreateDirectory(FilePath_DownloadedFolder);
        }
        yield return wfef;

        // remainder delete
        if(File.Exists(FilePath_Downloaded))
        {
            File.Delete(FilePath_Downloaded);
        }
        yield return wfef;

        // temp.file delete
        var tempPath = FilePath_Downloaded + ".temp";
        if(File.Exists(tempPath))
        {
            File.Delete(tempPath);
        }
        yield return wfef;
        
        // temp.file save
        File.WriteAllBytes(tempPath, bytes);
        yield return wfef;
        
        // change file name
        File.Move(tempPath, FilePath_Downloaded);
        yield return wfef;

        VersionData.AssetVersion = newAssetVersion;
    }
}
