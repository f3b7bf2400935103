// The portal page's client functions that the server code calls by name (View, PortalCalendar).

// startLoading/stopLoading: block and unblock an element (jquery.blockUI).
var App = {
    blockUI: function (el) { $(el).block({ message: null }); },
    unblockUI: function (el) { $(el).unblock(); }
};

// OnClientClick of the dashboard's dynamic links: note what was clicked in txtPostBackValue.
function setValueBeforePostback(type, value) {
    $('.scp-postback-value').val(value);
}

// onclick of the delete links: the server cancels the delete when confirm_value is "No".
function confirmDelete() {
    $('input[name=confirm_value]').val(confirm('Do you want to delete this record?') ? 'Yes' : 'No');
}

// onchange of the note's file input: show the chosen file's name in the note's txt_filename box.
function UploadFile(fileInput) {
    $('.cls-txtFilename').val(fileInput.value.split(/[\\\/]/).pop());
}

// Renders the events in label_json with FullCalendar. A click on an event writes its url (module##id)
// into assignedIDHiddenInput and clicks btnLink; a click on a day, when the role may add activities
// (hiddenPermission "1"), writes the date into select_date_module and shows the add-event choice.
function getCalendarData() {
    $(function () {
        var label = $('[id$=label_json]');
        var calendar = $('.scp-calendar');
        if (calendar.length == 0) {
            calendar = $('<div class="scp-calendar"></div>').insertAfter(label);
        }
        calendar.fullCalendar('destroy');
        calendar.fullCalendar({
            header: { left: 'prev,next today', center: 'title', right: 'month,agendaWeek,agendaDay' },
            events: JSON.parse(label.text() || '[]'),
            eventClick: function (event) {
                $('[id$=assignedIDHiddenInput]').val(event.url);
                $('[id$=btnLink]').click();
                return false;
            },
            dayClick: function (date) {
                if ($('[id$=hiddenPermission]').val() != '1') {
                    return;
                }
                var value = date.hasTime() ? date.format('YYYY-MM-DD HH:mm') : date.format('YYYY-MM-DD');
                $('[id$=select_date_module]').val(value);
                $('.scp-add-event-date').text(value);
                $('.scp-add-event').show();
            }
        });
    });
}

// Draw the calendar when the page shows it: the server's startup call "getCalendarData()" has no semicolon,
// and Mono writes it straight before its own startup code in one script block, so that block never runs.
$(function () {
    if ($('[id$=label_json]').parent().is(':visible')) {
        getCalendarData();
    }
});

// The menus: a module's title opens and closes its Add and View links.
$(document).on('click', '.scp-menu-title', function () {
    $(this).next('ul').toggle();
    return false;
});
