// Glue between the checkout pages and the billing provider's Stripe.js SDK, invoked from C# as Stripe.<Name>
// (CustomerPaymentCard, Checkout, PaymentStatus). Load it after the SDK: it keeps the SDK's Stripe() and takes the
// name over. The SDK is played by the stand-in server (billing/stripe.js), which answers unpaid.
(function () {
    const createStripe = window.Stripe;
    // The billing account's publishable key (public by design); the stand-in SDK takes any.
    const publishableKey = "pk_test_stand_in";

    let stripe = null;
    let elements = null;

    function provider() {
        if (stripe === null) {
            stripe = createStripe(publishableKey);
        }
        return stripe;
    }

    function showMessage(selector, text) {
        const element = document.querySelector(selector);
        if (element) {
            element.classList.remove("hidden");
            element.textContent = text;
        }
    }

    function setLoading(isLoading) {
        const submit = document.querySelector("#submit");
        if (submit) {
            submit.disabled = isLoading;
        }
        document.querySelector("#spinner")?.classList.toggle("hidden", !isLoading);
        document.querySelector("#button-text")?.classList.toggle("hidden", isLoading);
    }

    function statusText(status) {
        switch (status) {
            case "succeeded":
                return "Payment succeeded!";
            case "processing":
                return "Your payment is processing.";
            case "requires_payment_method":
                return "Your payment was not successful, please try again.";
            default:
                return "Something went wrong.";
        }
    }

    window.Stripe = {
        // The payment element for a new card, in CustomerPaymentCard's #payment-element.
        MountPaymentElement: function (clientSecret) {
            elements = provider().elements({ clientSecret: clientSecret });
            elements.create("payment").mount("#payment-element");
        },

        // Pays with the card entered in the payment element. A taken payment leaves for /PaymentStatus; otherwise
        // the provider's error shows in #payment-message.
        SubmitPayment: async function (email) {
            if (elements === null) {
                return;
            }
            setLoading(true);
            const { error } = await provider().confirmPayment({
                elements: elements,
                confirmParams: {
                    return_url: new URL("PaymentStatus", document.baseURI).href,
                    receipt_email: email
                }
            });
            if (error) {
                showMessage("#payment-message", error.message);
            }
            setLoading(false);
        },

        // The checkout page's payment status, in #payment-message.
        GetPaymentStatus: async function (clientSecret) {
            if (!clientSecret) {
                return;
            }
            const { paymentIntent, error } = await provider().retrievePaymentIntent(clientSecret);
            showMessage("#payment-message", error ? error.message : statusText(paymentIntent.status));
        },

        // The return page's status (the provider adds payment_intent_client_secret to return_url), in #paymentStatus.
        CheckPaymentStatus: async function () {
            // Let the page render its #paymentStatus first.
            await new Promise(resolve => setTimeout(resolve));
            const clientSecret = new URLSearchParams(window.location.search).get("payment_intent_client_secret");
            if (!clientSecret) {
                showMessage("#paymentStatus", "No payment to check.");
                return;
            }
            const { paymentIntent, error } = await provider().retrievePaymentIntent(clientSecret);
            showMessage("#paymentStatus", error ? error.message : statusText(paymentIntent.status));
        }
    };
})();
