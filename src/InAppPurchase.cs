/*
 * Connects Unity IAP to the game menus for two non-consumable products, an unlock and a donation.
 * Start begins store setup; the store then calls OnInitialized, which keeps the controller and
 * extensions, and every purchase or restore request is gated on these two fields. Purchase and
 * Donate start asynchronous purchases whose results come back through ProcessPurchase or
 * OnPurchaseFailed. Those callbacks match the product and report to a MainMenu or GUI found by
 * searching the scene. A failed setup replaces the reason text that Donate logs when purchasing is
 * inactive.
 */
using UnityEngine;
using System;
using UnityEngine.Purchasing;

public class InAppPurchase : MonoBehaviour, IStoreListener
{
    private IStoreController controller;
    private IExtensionProvider extensions;
    /// <summary>
    /// Set inside InitializePurchasing, so Start skips setup if it was already begun by an earlier
    /// call.
    /// </summary>
    bool initStarted = false;
    static Action<bool> ac;
    private string productIdDonation = "donate";
    private string productIdUnlock = "unlock";

    /// <summary>
    /// OnInitializeFailed replaces this with a more specific reason, and Donate logs it when the
    /// store is not ready.
    /// </summary>
    string purchasingNotActiveReason = "Purchasing not active.";

    void Start()
    {
        if (!initStarted)
            InitializePurchasing();

    }


    public void InitializePurchasing()
    {
        initStarted = true;
        // Initialize returns at once; the outcome arrives later through OnInitialized or
        // OnInitializeFailed on this listener.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(productIdUnlock, ProductType.NonConsumable); //import id in the Google Play & iTunes connection (they can't be the same)
        builder.AddProduct(productIdDonation, ProductType.NonConsumable); //import id in the Google Play & iTunes connection (they can't be the same)
        Debug.Log("Initialize purchase.");
        UnityPurchasing.Initialize(this, builder);
    }

    public void Donate()
    {
        if (IsInitialized())
        {
            // WithID gives null for an id the store did not load, which the null check below
            // covers.
            Product product = controller.products.WithID(productIdDonation);
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                controller.InitiatePurchase(product);
            }
            else
            {
                // Failures go through CloseDonationDialog(false), so whichever screen is open
                // closes its donation dialog.
                CloseDonationDialog(false);
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            CloseDonationDialog(false);
            Debug.Log(purchasingNotActiveReason);
        }
    }

    public void Purchase()
    {
        if (IsInitialized())
        {

            Product product = controller.products.WithID(productIdUnlock);
            
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                controller.InitiatePurchase(product);
            }
            else
            {
                // A non-empty message means failure here, while ProcessPurchase passes an empty
                // string on success.
                FindObjectOfType<MainMenu>().OnPurchaseCompleted("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            FindObjectOfType<MainMenu>().OnPurchaseCompleted("Purchasing not active.");
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        this.extensions = extensions;

        Debug.Log("In app initializaion successful.");

    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Any other failure reason keeps the default text.
        if (error == InitializationFailureReason.AppNotKnown)
        {
            purchasingNotActiveReason = "App not known.";
        }
        else if (error == InitializationFailureReason.NoProductsAvailable)
        {
            purchasingNotActiveReason = "No products available.";
        }
        else if (error == InitializationFailureReason.PurchasingUnavailable)
        {
            purchasingNotActiveReason = "Purchasing unavailable.";
        }
        Debug.Log("In app initializaion failed.");
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.Log("Purchase finished.");
        // Compares against the Product instances held by the same controller, so a purchased
        // product matches neither branch only if it is some other id.
        if (e.purchasedProduct == controller.products.WithID(productIdUnlock))
        {
            Settings.SetUnlockAllLevels();
            MainMenu mainMenu = FindObjectOfType<MainMenu>();
            if (mainMenu != null)
                mainMenu.OnPurchaseCompleted(string.Empty);
        } else if (e.purchasedProduct == controller.products.WithID(productIdDonation))
        {
            Settings.SetDonationOK(true);
            CloseDonationDialog(true);
        }
        // Complete tells Unity IAP the purchase is fully handled, so it is not delivered again on
        // a later launch.
        return PurchaseProcessingResult.Complete;
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            CloseFreeOrPurchaseDialog(false);
            return;
        }

        // Only Apple platforms take the restore path; everything else reports failure.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            IAppleExtensions apple = extensions.GetExtension<IAppleExtensions>();

            // The callback only logs; restored items are delivered through ProcessPurchase, which
            // sets the unlock again.
            apple.RestoreTransactions((result) => {

                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
            // The dialog is closed right after the request, without waiting for the callback.
            CloseFreeOrPurchaseDialog(true);
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            CloseFreeOrPurchaseDialog(false);
        }
    }

    private void CloseFreeOrPurchaseDialog(bool success)
    {
        MainMenu mainMenu = FindObjectOfType<MainMenu>();
        if (mainMenu != null)
            mainMenu.CloseFreeOrPurchaseCanvas();
    }

    public void CloseDonationDialog(bool success)
    {
        // GUI is preferred over MainMenu, and only one of them is notified.
        GUI gui = FindObjectOfType<GUI>();
        if (gui != null)
        {
            gui.OnDonationCompleted(success);
        }
        else
        {
            MainMenu mainMenu = FindObjectOfType<MainMenu>();
            if (mainMenu != null)
                mainMenu.OnDonationCompleted(success);
        }
    }
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Debug.Log("Purchase failed.");
        if (i == controller.products.WithID(productIdUnlock))
        {
            FindObjectOfType<MainMenu>().OnPurchaseCompleted("Purchase failed. Reason: " + p);
        } else if (i == controller.products.WithID(productIdDonation))
        {
            CloseDonationDialog(false);
        }
    }

    private bool IsInitialized()
    {
        // Both fields are set together in OnInitialized, so a null in either means setup has not
        // succeeded.
        return controller != null && extensions != null;
    }
}
