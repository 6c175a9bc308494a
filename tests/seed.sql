-- The tests' data: a public room (FD takes room 1 as public), rights, recycler prizes and a catalogue item.
-- Private rooms get ids from 300 on, three VL64 characters.
ALTER TABLE rooms AUTO_INCREMENT = 300;
INSERT INTO rooms (id, name, ccts, model) VALUES (1, 'Lobby', 'hh_room_lobby cam1', 'lobby_a');
INSERT INTO rank_fuserights (minrank, fuseright) VALUES (1, 'fuse_login'), (5, 'fuse_moderator_access');
INSERT INTO system_recycler (chance, rclr_reward) VALUES (0, 700), (5, 700), (40, 700), (200, 700), (2000, 700);
INSERT INTO catalogue_items (id, page_id, tid, price) VALUES (1, 2, 800, 30);
