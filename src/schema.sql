-- The tables of ebdb that Form1.DoWork reads and writes.
CREATE TABLE IF NOT EXISTS cmds (
    id_nb INT NOT NULL,
    cmd VARCHAR(20) NOT NULL,
    time VARCHAR(20)
);

CREATE TABLE IF NOT EXISTS real_status (
    idNobreak INT NOT NULL PRIMARY KEY,
    ip_voltage VARCHAR(20),
    ip_fault VARCHAR(20),
    op_voltage VARCHAR(20),
    op_current VARCHAR(20),
    ip_frequency VARCHAR(20),
    battery VARCHAR(20),
    temperature VARCHAR(20),
    final VARCHAR(20),
    updated_at DATETIME
);
