// Stand-in for the Unity engine: SceneManagement (scenes built from Engine's registry), SocialPlatforms and Purchasing (always unpaid).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public struct Scene
    {
        internal int h;
        public string name { get; internal set; }
        public string path => name;
        public int handle => h;
        public int buildIndex => -1;
        public bool isLoaded => h != 0 && h == Engine.sceneHandle;
        public bool IsValid() => h != 0;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects() => isLoaded ? Engine.Roots.ToArray() : new GameObject[0];
        public static bool operator ==(Scene a, Scene b) => a.h == b.h;
        public static bool operator !=(Scene a, Scene b) => a.h != b.h;
        public override bool Equals(object o) => o is Scene s && s.h == h;
        public override int GetHashCode() => h;
    }
    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;
        public static int sceneCount => Engine.ActiveScene == "" ? 0 : 1;
        public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene, h = Engine.ActiveScene == "" ? 0 : Engine.sceneHandle };
        /// <summary>Builds the scene registered under this name (Engine.RegisterScene) at the end of the current frame.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.LoadScene(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName) { Engine.LoadScene(sceneName); return new AsyncOperation(); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName);
        internal static void RaiseLoaded()
        {
            var s = GetActiveScene();
            sceneLoaded?.Invoke(s, LoadSceneMode.Single);
            activeSceneChanged?.Invoke(default, s);
        }
        internal static void RaiseUnloaded(Scene s) => sceneUnloaded?.Invoke(s);
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile { string userName { get; } string id { get; } }
    public interface ILocalUser : IUserProfile { bool authenticated { get; } void Authenticate(Action<bool> callback); }
    public interface ISocialPlatform { ILocalUser localUser { get; } }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public class ProductDefinition
    {
        public string id { get; } public string storeSpecificId { get; } public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
    }
    public class ProductMetadata
    {
        public string localizedPriceString { get; } = ""; public string localizedTitle { get; } = ""; public string localizedDescription { get; } = "";
        public string isoCurrencyCode { get; } = ""; public decimal localizedPrice { get; }
    }
    /// <summary>Has no receipt unless a test builds one.</summary>
    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase { get; }
        public string transactionID { get; }
        public string receipt { get; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
        public Product(ProductDefinition definition, bool availableToPurchase = false, string transactionID = null, string receipt = null)
        { this.definition = definition; this.availableToPurchase = availableToPurchase; this.transactionID = transactionID; this.receipt = receipt; }
    }
    public class ProductCollection
    {
        readonly Product[] products;
        public ProductCollection(IEnumerable<Product> p) { products = p.ToArray(); }
        public Product[] all => products;
        public Product WithID(string id) => products.FirstOrDefault(p => p.definition.id == id);
    }
    public class PurchaseEventArgs { public Product purchasedProduct { get; } public PurchaseEventArgs(Product p) { purchasedProduct = p; } }

    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IStoreExtension { }
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }
    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }
    public interface IPurchasingModule { }
    public class StandardPurchasingModule : IPurchasingModule { public static StandardPurchasingModule Instance() => new StandardPurchasingModule(); }
    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id, type)); return this; }
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) => AddProduct(id, type);
    }
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> d = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (var s in stores) d[s] = id; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => d.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => d.GetEnumerator();
    }
    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AppleAppStore { public const string Name = "AppleAppStore"; }

    /// <summary>The store is unavailable: Initialize always reports failure. Only a test may install a store of its own through TestStore.</summary>
    public static class UnityPurchasing
    {
        /// <summary>Test hook: when set, Initialize hands this controller to the listener instead of failing.</summary>
        public static IStoreController TestStore;
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (TestStore != null) listener.OnInitialized(TestStore, null);
            else listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
        }
    }
}
