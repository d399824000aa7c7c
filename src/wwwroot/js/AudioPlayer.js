// Glue for the AudioPlayer component (window.AudioPlayer) on the browser's own <audio> element: play and pause,
// seeking with the range slider, and the elapsed and total time texts (m:ss).
window.AudioPlayer = (function () {
    // The element last started, paused again by Dispose.
    let playing = null;

    function format(seconds) {
        const whole = isFinite(seconds) ? Math.floor(seconds) : 0;
        return Math.floor(whole / 60) + ':' + String(whole % 60).padStart(2, '0');
    }

    return {
        PlayOrPause: async function (audio, slider, currentTime, button) {
            audio.ontimeupdate = function () {
                slider.value = audio.currentTime;
                currentTime.textContent = format(audio.currentTime);
            };
            audio.onended = () => button.classList.replace('icon-pause', 'icon-play');

            if (!audio.paused) {
                audio.pause();
                button.classList.replace('icon-pause', 'icon-play');
                return;
            }
            // The <source> follows the chosen language; a changed address is loaded before playing.
            const source = audio.querySelector('source');
            if (source && audio.currentSrc !== source.src) {
                audio.load();
            }
            try {
                await audio.play();
            } catch {
                // Nothing playable (no audio uploaded for this language).
                return;
            }
            playing = audio;
            button.classList.replace('icon-play', 'icon-pause');
        },

        Seek: function (audio, slider, currentTime) {
            audio.currentTime = Number(slider.value);
            currentTime.textContent = format(audio.currentTime);
        },

        GetDuration: function (audio) {
            return format(audio.duration);
        },

        // The slider runs over the track's seconds.
        GetSliderMax: function (audio, slider) {
            return isFinite(audio.duration) ? audio.duration : 0;
        },

        Dispose: function () {
            if (playing) {
                playing.pause();
                playing = null;
            }
        }
    };
})();
