// Stands in for the billing provider's Stripe.js SDK, which can't be had: only the parts the app's glue
// (js/Stripe.js) calls. Stripe(key) gives elements() with a payment element (here a plain card-number input),
// confirmPayment() and retrievePaymentIntent(), which talk to the stand-in server's billing/v1 API (Billing.cs).
// That API answers unpaid, so confirmPayment gives back the decline error as the real SDK would.
window.Stripe = function (publishableKey) {
    const api = "/billing/v1/payment_intents/";

    // A client secret is "{intent id}_secret_{random}".
    const intentIdOf = clientSecret => (clientSecret || "").split("_secret_")[0];

    async function send(path, init) {
        const response = await fetch(path, init);
        const body = await response.json();
        return response.ok ? { paymentIntent: body } : { error: body.error };
    }

    return {
        elements: function (options) {
            let cardInput = null;
            return {
                clientSecret: options.clientSecret,
                cardNumber: () => cardInput ? cardInput.value : "",
                create: function (type) {
                    return {
                        mount: function (selector) {
                            cardInput = document.createElement("input");
                            cardInput.className = "lineInput";
                            cardInput.inputMode = "numeric";
                            cardInput.autocomplete = "cc-number";
                            cardInput.placeholder = "Card number";
                            document.querySelector(selector).replaceChildren(cardInput);
                        }
                    };
                }
            };
        },

        // On success the provider leaves for return_url with the intent in the query; otherwise it answers { error }.
        confirmPayment: async function ({ elements, confirmParams }) {
            const clientSecret = elements.clientSecret;
            const id = intentIdOf(clientSecret);
            const result = await send(api + encodeURIComponent(id) + "/confirm", {
                method: "POST",
                headers: { "Content-Type": "application/json" },
                body: JSON.stringify({ clientSecret: clientSecret, cardNumber: elements.cardNumber() })
            });
            if (result.error) {
                return { error: result.error };
            }

            const returnUrl = new URL(confirmParams.return_url, document.baseURI);
            returnUrl.searchParams.set("payment_intent", id);
            returnUrl.searchParams.set("payment_intent_client_secret", clientSecret);
            returnUrl.searchParams.set("redirect_status", result.paymentIntent.status);
            window.location.assign(returnUrl.href);
            return {};
        },

        retrievePaymentIntent: function (clientSecret) {
            return send(api + encodeURIComponent(intentIdOf(clientSecret)) +
                "?client_secret=" + encodeURIComponent(clientSecret));
        }
    };
};
