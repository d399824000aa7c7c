// Map glue for the C# map components and pages (window.Maps), drawn with Leaflet (global L) on a plain background:
// there is no tile layer. Place search, the place at a clicked point and walking routes come from the stand-in map
// services on the same host (maps/search, maps/reverse, maps/route). Picks go back to the static [JSInvokable]
// methods of the client assembly: PointSelectionMap.ResultsFound/ResultFound, SoundEdit.SetLocation and
// WalkingTourEdit.SetNewPoint/SetNewPointClick/SetEditPoint.
window.Maps = (function () {
    const assembly = 'SolbeVan.Client';

    // One map at a time: the pages show at most one.
    let map = null;
    let layers = null;        // markers and lines drawn from the C# data
    let results = null;       // search results (point selection map)
    let editMarker = null;    // the position being picked (a sound's place, a new tour stop)
    let mode = null;          // 'poi', 'locations', 'soundEdit' or 'tour'
    let cursor = null;
    let tourPoints = [];
    let routeTicket = 0;

    const colors = { place: '#1971c2', result: '#e8590c', edit: '#c2255c', stop: '#2f9e44' };

    function invoke(method, ...args) {
        return DotNet.invokeMethodAsync(assembly, method, ...args);
    }

    // A GPSData of (0, 0) is the models' unset position.
    function hasPosition(gps) {
        return gps != null && (gps.latitude !== 0 || gps.longitude !== 0);
    }

    // The first text of a per-language dictionary (NameLoc, ...).
    function firstText(localized) {
        return localized ? Object.values(localized)[0] ?? '' : '';
    }

    function marker(latLng, color, label) {
        const m = L.circleMarker(latLng, { radius: 8, color: color, fillColor: color, fillOpacity: 0.7, bubblingMouseEvents: false });
        if (label) {
            m.bindTooltip(label);
        }
        return m;
    }

    // Creates the map in the element with this id; false when the page did not render it.
    function createMap(id, center, zoom) {
        disposeMap();
        if (!document.getElementById(id)) {
            return false;
        }
        map = L.map(id, { center: center, zoom: zoom });
        L.control.scale().addTo(map);
        layers = L.layerGroup().addTo(map);
        results = L.layerGroup().addTo(map);
        return true;
    }

    function fit(latLngs) {
        if (latLngs.length > 0) {
            map.fitBounds(L.latLngBounds(latLngs), { maxZoom: 16, padding: [30, 30] });
        }
    }

    function disposeMap() {
        if (map) {
            map.remove();
        }
        map = layers = results = editMarker = null;
        mode = cursor = null;
        tourPoints = [];
    }

    async function search(query, max) {
        const response = await fetch('maps/search?' + new URLSearchParams({ query: query ?? '', max: max ?? 10 }));
        return await response.json();
    }

    // The place at a point (or the point itself) as an ItemLocation.
    async function reverse(latitude, longitude) {
        const response = await fetch('maps/reverse?' + new URLSearchParams({ lat: latitude, lon: longitude }));
        return await response.json();
    }

    function moveEditMarker(latitude, longitude, label) {
        if (!map) {
            return;
        }
        if (editMarker) {
            editMarker.remove();
        }
        editMarker = marker([latitude, longitude], colors.edit, label).addTo(map);
        map.setView([latitude, longitude], Math.max(map.getZoom(), 15));
    }

    // A position picked on the map, in a search box or from the browser: a new tour stop on the walking tour map,
    // the sound's place otherwise.
    async function pick(latitude, longitude, address) {
        if (address == null) {
            address = (await reverse(latitude, longitude)).address;
        }
        moveEditMarker(latitude, longitude, address);
        if (mode === 'tour') {
            await invoke('SetNewPoint', latitude, longitude, address);
        } else {
            await invoke('SetLocation', latitude, longitude, address);
        }
    }

    function drawPoiPoints(points) {
        layers.clearLayers();
        for (const [kind, locations] of Object.entries(points ?? {})) {
            for (const location of locations ?? []) {
                if (location && hasPosition(location.gpsData)) {
                    const label = kind + ': ' + (location.locationDisplayName ?? location.address ?? '');
                    marker([location.gpsData.latitude, location.gpsData.longitude], colors.place, label).addTo(layers);
                }
            }
        }
    }

    function setCursor(cursorType) {
        cursor = cursorType || null;
        if (map) {
            map.getContainer().style.cursor = cursor ?? '';
        }
    }

    function drawTour() {
        layers.clearLayers();
        tourPoints.forEach(function (point, index) {
            if (!hasPosition(point.gpsData)) {
                return;
            }
            const name = firstText(point.nameLoc) || point.address || '';
            marker([point.gpsData.latitude, point.gpsData.longitude], colors.stop, (index + 1) + '. ' + name)
                .on('click', () => invoke('SetEditPoint', point.id))
                .addTo(layers);
        });
    }

    // The walking route through the stops that have a position, in list order.
    async function drawRoute() {
        const ticket = ++routeTicket;
        const stops = tourPoints.filter(p => hasPosition(p.gpsData)).map(p => p.gpsData);
        if (stops.length < 2) {
            return;
        }
        const response = await fetch('maps/route', {
            method: 'POST',
            headers: { 'Content-Type': 'application/json' },
            body: JSON.stringify(stops)
        });
        const line = await response.json();
        // A later call has redrawn the tour meanwhile.
        if (ticket !== routeTicket || !map || mode !== 'tour') {
            return;
        }
        L.polyline(line, { color: colors.stop, weight: 4 }).addTo(layers);
    }

    // The address search boxes of the sound edit page (queryTbx) and of the tour stop popup (queryTbxGuest): typing
    // offers the places found, choosing one (or Enter for the first) picks it.
    const searchBoxes = ['queryTbx', 'queryTbxGuest'];
    const offered = new Map();

    function optionText(place) {
        return place.locationDisplayName ? place.locationDisplayName + ' - ' + place.address : place.address;
    }

    function pickPlace(place) {
        return pick(place.gpsData.latitude, place.gpsData.longitude, place.address);
    }

    document.addEventListener('input', async function (e) {
        const box = e.target;
        if (!searchBoxes.includes(box.id)) {
            return;
        }
        if (offered.has(box.value)) {
            await pickPlace(offered.get(box.value));
            return;
        }
        const found = await search(box.value, 10);
        let list = document.getElementById(box.id + 'Places');
        if (!list) {
            list = document.createElement('datalist');
            list.id = box.id + 'Places';
            document.body.appendChild(list);
            box.setAttribute('list', list.id);
        }
        offered.clear();
        list.replaceChildren(...found.map(function (place) {
            offered.set(optionText(place), place);
            const option = document.createElement('option');
            option.value = optionText(place);
            return option;
        }));
    });

    document.addEventListener('keydown', async function (e) {
        if (e.key !== 'Enter' || !searchBoxes.includes(e.target.id)) {
            return;
        }
        const found = await search(e.target.value, 1);
        if (found.length > 0) {
            await pickPlace(found[0]);
        }
    });

    return {
        // The point selection map: the given points, search results on request, and with a cursor set (the page's
        // "pick a location" step) a click answers the place there through ResultFound.
        PoiSelection: function (longitude, latitude, points, cursorType) {
            if (!createMap('poiSelectionMap', [latitude, longitude], 13)) {
                return;
            }
            mode = 'poi';
            drawPoiPoints(points);
            setCursor(cursorType);
            map.on('click', async function (e) {
                if (!cursor) {
                    return;
                }
                await invoke('ResultFound', await reverse(e.latlng.lat, e.latlng.lng));
            });
        },

        // Searches the places; shows them on the map (a click on one answers it through ResultFound) and answers them
        // all through ResultsFound.
        SearchPoi: async function (query, maxCount) {
            const found = await search(query, maxCount);
            if (map && mode === 'poi') {
                results.clearLayers();
                for (const place of found) {
                    marker([place.gpsData.latitude, place.gpsData.longitude], colors.result, optionText(place))
                        .on('click', () => invoke('ResultFound', place))
                        .addTo(results);
                }
                fit(found.map(p => [p.gpsData.latitude, p.gpsData.longitude]));
            }
            await invoke('ResultsFound', found);
        },

        UpdatePoiPoints: function (points) {
            if (map && mode === 'poi') {
                drawPoiPoints(points);
            }
        },

        ChangeCursor: function (cursorType) {
            setCursor(cursorType);
        },

        // The places of an experience (its anchors), a sound, or lists of them. In edit mode the sound's place is
        // the picked position: a click on the map moves it and answers it through SetLocation.
        LocationsMap: function (experience, sound, experiences, sounds, isEdit) {
            if (!createMap('locationsMap', [0, 0], 2)) {
                return;
            }
            mode = isEdit ? 'soundEdit' : 'locations';
            const shown = [];
            function place(gps, label) {
                if (hasPosition(gps)) {
                    marker([gps.latitude, gps.longitude], colors.place, label).addTo(layers);
                    shown.push([gps.latitude, gps.longitude]);
                }
            }
            for (const e of [experience, ...(experiences ?? [])]) {
                if (e) {
                    (e.anchors ?? []).forEach(a => place(a.gpsData, firstText(e.nameLoc)));
                }
            }
            for (const s of (sounds ?? [])) {
                place(s.gpsData, firstText(s.nameLoc));
            }
            if (sound) {
                if (isEdit) {
                    if (hasPosition(sound.gpsData)) {
                        editMarker = marker([sound.gpsData.latitude, sound.gpsData.longitude], colors.edit, sound.address).addTo(map);
                        shown.push([sound.gpsData.latitude, sound.gpsData.longitude]);
                    }
                } else {
                    place(sound.gpsData, firstText(sound.nameLoc));
                }
            }
            fit(shown);
            if (isEdit) {
                map.on('click', e => pick(e.latlng.lat, e.latlng.lng));
            }
        },

        // The walking tour's stops (a click on one opens it through SetEditPoint) and its route; a click on the map
        // starts a new stop there through SetNewPointClick.
        WalkingTour: function (mapPoints) {
            if (!createMap('walkingTourMap', [0, 0], 2)) {
                return;
            }
            mode = 'tour';
            tourPoints = mapPoints ?? [];
            drawTour();
            fit(tourPoints.filter(p => hasPosition(p.gpsData)).map(p => [p.gpsData.latitude, p.gpsData.longitude]));
            drawRoute();
            map.on('click', async function (e) {
                const place = await reverse(e.latlng.lat, e.latlng.lng);
                moveEditMarker(e.latlng.lat, e.latlng.lng, place.address);
                await invoke('SetNewPointClick', e.latlng.lat, e.latlng.lng, place.address);
            });
        },

        // The tour's current stops, redrawn with their route.
        CalculateRoute: async function (mapPoints) {
            if (!map || mode !== 'tour') {
                return;
            }
            tourPoints = mapPoints ?? [];
            if (editMarker) {
                editMarker.remove();
                editMarker = null;
            }
            drawTour();
            await drawRoute();
        },

        AddPointToMap: function (point) {
            if (!map || mode !== 'tour') {
                return;
            }
            tourPoints = [...tourPoints, point];
            if (editMarker) {
                editMarker.remove();
                editMarker = null;
            }
            drawTour();
            fit(tourPoints.filter(p => hasPosition(p.gpsData)).map(p => [p.gpsData.latitude, p.gpsData.longitude]));
            drawRoute();
        },

        SetInputAddress: function (address, input) {
            if (input) {
                input.value = address ?? '';
            }
        },

        // The browser's position, picked as if clicked on the map.
        GetUsersPosition: function () {
            navigator.geolocation.getCurrentPosition(p => pick(p.coords.latitude, p.coords.longitude));
        },

        MapDispose: function () {
            disposeMap();
        }
    };
})();
