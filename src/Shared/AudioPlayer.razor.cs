/*
 * Runs an audio player by passing the rendered audio element, play/pause button, track slider and
 * time display to JavaScript functions under "AudioPlayer". Play and pause happen in script. After
 * a call, the component stores the duration and slider maximum that the script returns, or redraws
 * after a seek. A file picked for upload goes to the parent through UploadSoundRequested. Disposal
 * calls the script's own dispose function.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace SolbeVan.Client.Shared
{
    public partial class AudioPlayer : IDisposable
    {
        [Inject] private IStringLocalizer<Localization.GeneralLocalization> Loc { get; set; }
        [Inject] DataBaseHandler DataHandler { get; set; }
        [Inject] HttpClient http { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }

        [Parameter] public Sound Sound { get; set; }
        [Parameter] public Language LangSelection { get; set; }
        [Parameter] public bool Upload { get; set; }
        [Parameter] public EventCallback<IBrowserFile> UploadSoundRequested { get; set; }
        [Parameter] public bool IsProcessing {  get; set; }

        /// <summary>
        /// Blazor fills these references when the component renders. The script reads and updates
        /// the elements through them.
        /// </summary>
        private ElementReference _audioPlayer;
        private ElementReference _playPauseBtn;
        private ElementReference _trackSlider;
        private ElementReference _currentTime;
        private bool HttpErrorHidden { get; set; } = true;
        private string _audioDuration = "0:00";
        private string _audioCurrentTime = "0:00";
        /// <summary>
        /// Stays at 100 until GetDuration stores the maximum that the script works out for the
        /// slider.
        /// </summary>
        private float _sliderMax = 100f;

        private async void PlayOrPause()
        {
            await JSRuntime.InvokeVoidAsync("AudioPlayer.PlayOrPause", _audioPlayer, _trackSlider, _currentTime, _playPauseBtn);

        }

        private async void GetDuration()
        {
            _audioDuration = await JSRuntime.InvokeAsync<string>("AudioPlayer.GetDuration", _audioPlayer);
            _sliderMax = await JSRuntime.InvokeAsync<float>("AudioPlayer.GetSliderMax", _audioPlayer, _trackSlider);
            // Redraws so the new duration text and slider range show up.
            StateHasChanged();
        }

        private async Task Seek()
        {
            await JSRuntime.InvokeVoidAsync("AudioPlayer.Seek", _audioPlayer, _trackSlider, _currentTime);
            StateHasChanged();

        }

        private async Task UploadAudio(InputFileChangeEventArgs e)
        {
            // With no Sound set, the picked file is dropped and the parent is not told.
            if (Sound == null) { return; }
            await UploadSoundRequested.InvokeAsync(e.File);
        }

        public async void Dispose()
        {
            // Clean function
            await JSRuntime.InvokeVoidAsync("AudioPlayer.Dispose");
        }
    }
}
