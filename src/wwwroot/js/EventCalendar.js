// A gathering's calendar of events, drawn with FullCalendar (lib/fullcalendar/index.global.min.js)
// into the EventCalender component's #eventCalendar element. When editable, the user's actions
// call back the gathering edit page's [JSInvokable] methods: selecting a time span asks to add
// an event, clicking an event asks to edit or remove it, dragging or resizing one changes it.
// Times are the events' own wall-clock times: .NET DateTimes without an offset, shown as local
// times and sent back without an offset.
(function () {
    const assembly = 'SolbeVan.Client';

    function pad(n) {
        return String(n).padStart(2, '0');
    }

    function toDotNetDate(date) {
        return date.getFullYear() + '-' + pad(date.getMonth() + 1) + '-' + pad(date.getDate()) +
            'T' + pad(date.getHours()) + ':' + pad(date.getMinutes()) + ':' + pad(date.getSeconds());
    }

    // GatheringEvent as .NET serializes it -> FullCalendar event; the ids are the same.
    function toCalendarEvent(gatheringEvent) {
        return {
            id: gatheringEvent.id,
            start: gatheringEvent.startTime,
            end: gatheringEvent.endTime
        };
    }

    // FullCalendar event -> EventItem (id, start, end).
    function toEventItem(event) {
        return {
            id: event.id,
            start: toDotNetDate(event.start),
            end: toDotNetDate(event.end || event.start)
        };
    }

    function eventChanged(info) {
        DotNet.invokeMethodAsync(assembly, 'EventChanged', toEventItem(info.event));
    }

    window.EventCalendar = {
        calendar: null,
        editable: false,

        // The edit page redraws with InitCalendar(gathering) alone: the calendar then keeps the
        // editable setting of the earlier call.
        InitCalendar: function (gathering, editable) {
            if (editable !== undefined) {
                this.editable = editable;
            }
            this.destroyCalendar();

            const element = document.getElementById('eventCalendar');
            if (!element) {
                return;
            }
            const canEdit = this.editable;
            const calendar = new FullCalendar.Calendar(element, {
                initialView: 'timeGridWeek',
                headerToolbar: {
                    left: 'prev,next today',
                    center: 'title',
                    right: 'dayGridMonth,timeGridWeek,timeGridDay'
                },
                events: (gathering.gatheringEvents || []).map(toCalendarEvent),
                selectable: canEdit,
                editable: canEdit,
                select: function (info) {
                    calendar.unselect();
                    DotNet.invokeMethodAsync(assembly, 'EnableAddEventPopup',
                        toDotNetDate(info.start), toDotNetDate(info.end));
                },
                eventClick: function (info) {
                    if (canEdit) {
                        DotNet.invokeMethodAsync(assembly, 'EnableEditEventPopup', toEventItem(info.event));
                    }
                },
                eventDrop: eventChanged,
                eventResize: eventChanged
            });
            calendar.render();
            this.calendar = calendar;
        },

        addCalendarEvent: function (gatheringEvent) {
            if (this.calendar) {
                this.calendar.addEvent(toCalendarEvent(gatheringEvent));
            }
        },

        removeCalendarEvent: function (id) {
            const event = this.calendar ? this.calendar.getEventById(id) : null;
            if (event) {
                event.remove();
            }
        },

        destroyCalendar: function () {
            if (this.calendar) {
                this.calendar.destroy();
                this.calendar = null;
            }
        }
    };
})();
